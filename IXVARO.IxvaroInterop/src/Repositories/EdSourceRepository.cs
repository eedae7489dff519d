/*
 * Finds or adds source rows in [tblEDSources] for a session, and lists all sources. FindOrCreate
 * runs one batch. If a row already has the same session, path and file name, the first such row is
 * selected; otherwise a new row is inserted with fixed defaults and returned through OUTPUT. Both
 * branches return columns in the same order, so ParseEdSource can read the result of either.
 * GetAll selects the columns named in RequiredFields.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Text;
using VELMELIA.GenUtils.Sql;
using IXVARO.IxvaroInterop.EdSessions;
using IXVARO.IxvaroInterop.EdSources;
using Microsoft.Data.SqlClient;

namespace IXVARO.IxvaroInterop.Repositories
{
    public class EdSourceRepository
    {
        private readonly QueryExecutor Qex;

        public EdSourceRepository(IDatabase database)
        {
            this.Qex = QueryStart.WithDatabase(database);
        }

        public EdSource FindOrCreate(EdSession session, EdSourceType sourceType, string sourceName, string sourcePath, string sourceFilename, string outlookFolderId, string creator, string workstation)
        {
            // Path and file name are compared as "equal, or both NULL", because "NULL = NULL" is
            // not true in SQL. Type, name and folder id are not part of the match, so an existing
            // row is returned unchanged even if those values differ. On insert, OrSourceName takes
            // the same value as SourceName, and Created and SummaryLastMod come from the server's
            // GETDATE(). Every remaining column gets a fixed 0 or NULL.
            return this.Qex.ReturnsScalar<EdSource>(this.ParseEdSource)
                .WithText(
                    // This handles cases where the session has crashed during processing and appended duplicates to the database already
                    @"
IF EXISTS (SELECT * FROM [dbo].[tblEDSources] WHERE [SessionID]=@SessionID AND ([SourcePath]=@SourcePath OR ([SourcePath] IS NULL AND @SourcePath IS NULL)) AND ([SourceFileName]=@SourceFileName OR ([SourceFileName] IS NULL AND @SourceFileName IS NULL)))
BEGIN
    SELECT TOP(1) Id, SessionID, SourceType, SourceName, SourceName, SourcePath, SourceFileName, SourceOLFolderID
	FROM [dbo].[tblEDSources] 
    WHERE [SessionID]=@SessionID AND ([SourcePath]=@SourcePath OR ([SourcePath] IS NULL AND @SourcePath IS NULL)) AND ([SourceFileName]=@SourceFileName OR ([SourceFileName] IS NULL AND @SourceFileName IS NULL))
END
ELSE
BEGIN
    INSERT INTO [dbo].[tblEDSources] 
	    ([SessionID], [SourceType], [SourceName], [OrSourceName], [SourcePath], [SourceFileName], [SourceOLFolderID], [Creator], [WorkStation], [SourceTargetFolder], [SourceAtts], [SourceInfo], [StoreID], [Description], [Created], [SummaryLastMod], [Status], [EmailDedupMethod], [HashComposite], [CustodianName], [ItemTotal], [ItemCount] )
    OUTPUT inserted.Id, inserted.SessionID, inserted.SourceType, inserted.SourceName, inserted.SourceName, inserted.SourcePath, inserted.SourceFileName, inserted.SourceOLFolderID
    VALUES (@SessionID, @SourceType, @SourceName, @SourceName, @SourcePath, @SourceFileName, @SourceOLFolderID, @Creator, @WorkStation, NULL, 0, NULL, NULL, NULL, GETDATE(), GETDATE(), 0, 0, 0, NULL, 0, 0 )
END
"
                )
                .AddIntParameter("@SessionID", session.Id)
                .AddIntParameter("@SourceType", (int)sourceType)
                .AddStringParameter("@SourceName", sourceName)
                .AddStringNullableParameter("@SourcePath", sourcePath)
                .AddStringNullableParameter("@SourceFileName", sourceFilename)
                .AddStringNullableParameter("@SourceOLFolderID", outlookFolderId)
                .AddStringNullableParameter("@Creator", creator)
                .AddStringNullableParameter("@WorkStation", workstation)
                .Execute();
        }

        public IList<EdSource> GetAll()
        {
            // The column list must supply every column that ParseEdSource reads.
            return this.Qex.ReturnsCollection<EdSource>(this.ParseEdSource)
                .WithText("SELECT " + RequiredFields + "FROM [dbo].[tblEDSources]")
                .Execute();
        }

        private const string RequiredFields = "[Id], [SessionId], [SourceType], [SourceName], [SourcePath], [SourceFilename], [SourceOLFolderID]";

        /// <summary>
        /// Path, file name and folder id may be NULL and are read with the nullable helper. Id,
        /// session, type and name are read as required values.
        /// </summary>
        private EdSource ParseEdSource(DbDataReader reader)
        {
            var sourceId = reader.GetInt32("Id");
            var sessionId = reader.GetInt32("SessionId");
            var sourceType = reader.GetInt32("SourceType");
            var sourceName = reader.GetString("SourceName");
            var sourcePath = reader.GetStringNullable("SourcePath");
            var sourceFilename = reader.GetStringNullable("SourceFilename");
            var sourceOlFolderId = reader.GetStringNullable("SourceOLFolderID");
            return new EdSource(sourceId, sessionId, sourceType, sourceName, sourcePath, sourceFilename, sourceOlFolderId);
        }
    }
}
