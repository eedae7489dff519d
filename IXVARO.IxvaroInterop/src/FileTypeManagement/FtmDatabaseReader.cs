/*
 * Reads file-type rows from a database named by a connection string, joining each file type to its
 * application name. Each query builds a new executor from the string and wraps the rows in a
 * Result with exit code 0. There are two queries: a full one and one with only index and
 * application name.
 */
using System.Collections.Generic;

using VELMELIA.GenUtils.Sql;

namespace IXVARO.IxvaroInterop.FileTypeManagement
{
	internal class FtmDatabaseReader
	{
		public FtmDatabaseReader( string ftmDatabase )
		{
			FtmDatabase = ftmDatabase;
		}

		public string FtmDatabase { get; }

		public Result GetFileTypes()
		{
			return GetFileTypesSql();
		}

		public Result GetSourceAppAssignments()
		{
			return GetSourceAppAssignmentsSql();
		}

		private QueryExecutor GetExecutor()
		{
			// The connection string is parsed on each call, so every query uses a freshly built
			// executor.
			return QueryStart.WithDatabase( DbConnector.Parse( FtmDatabase ) );
		}

		private Result GetFileTypesSql()
		{
			// The column positions must match the SELECT order below. The row index is used both
			// as the pair's key and as FiIndex.
			ResultParser<KeyValuePair<int, FileType>> parser =
				( reader => new KeyValuePair<int, FileType>( reader.GetInt32( 0 ), new FileType
				{
					FiIndex = reader.GetInt32( 0 ),
					Extensions = reader.GetString( 1 ),
					ActiveExtension = reader.GetString( 2 ),
					TextExtraction = reader.GetBoolean( 3 ),
					Include = reader.GetBoolean( 4 ),
					Exclude = reader.GetBoolean( 5 ),
					AppName = reader.GetString( 6 ),
				} ) );

			// The inner JOIN leaves out file types whose application ID has no matching row in
			// tblApps.
			IList<KeyValuePair<int, FileType>> fileTypes = GetExecutor().ReturnsCollection( parser )
				.WithText( @"
SELECT ft.[_fiIndex], ft.[_fiExt], ft.[_fiActiveExt], ft.[_fiText], ft.[_fiInc], ft.[_fiExc], app.[_AppName]
FROM tblFileTypes ft
JOIN tblApps app ON app.[_AppCode] = ft.[_fiAppID]
" )
				.Execute();

			// Exit code 0 is set whenever Execute returns. An exception from the query propagates
			// instead of producing a Result.
			return new Result
			{
				ExitCode = 0,
				FileTypes = fileTypes
			};
		}

		private Result GetSourceAppAssignmentsSql()
		{
			// Only FiIndex and AppName are filled in. The other FileType members keep their
			// defaults.
			ResultParser<KeyValuePair<int, FileType>> parser =
				( reader => new KeyValuePair<int, FileType>( reader.GetInt32( 0 ), new FileType
				{
					FiIndex = reader.GetInt32( 0 ),
					AppName = reader.GetString( 1 ),
				} ) );

			IList<KeyValuePair<int, FileType>> fileTypes = GetExecutor().ReturnsCollection( parser )
				.WithText( @"
SELECT ft.[_fiIndex], app.[_AppName]
FROM tblFileTypes ft
JOIN tblApps app ON app.[_AppCode] = ft.[_fiAppID]
" )
				.Execute();

			return new Result
			{
				ExitCode = 0,
				FileTypes = fileTypes
			};
		}
	}
}
