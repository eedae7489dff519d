/*
 * Wraps a SQL Server database holding NSRL SHA-1 hashes and a History table of import runs, with
 * every query going through the Qex builder. CreateNistStore prepares the database, a NIST
 * filegroup where it can, and both tables. NistHashLoader then calls RefreshSchema, AddHistory,
 * AddHashes per batch, AddIndexes, DeleteDuplicates and SetHistoryCompleted in that order. The
 * Get* readers look at the newest History row or at row counts and return defaults on failure.
 * Tables and indexes are placed on the NIST filegroup when it exists, otherwise on PRIMARY.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Sql.SqlServer;
using VELMELIA.Logging;
using Microsoft.Data.SqlClient;

namespace IXVARO.NistConfiguration
{
    public class NistStore
    {
        public const string DefaultNistDbName = "EDA_NIST";
        public const string HashesTableName = "EdaNsrlHashes";
        private readonly DbConnector _dbConnector;

        /// <summary>
        /// Stays null when the connection details are empty. The Get* methods and TestDbConnection
        /// check for that and return defaults; every other member assumes it is set.
        /// </summary>
        private readonly QueryExecutor Qex;

        public NistStore(string dbServer, string dbUser, string dbPassword, string dbName, string dbAuthMode)
        {
            // If dbAuthMode names no SqlAuthenticationMode member, the failed parse leaves dbMode
            // at the enum's default value and construction continues.
            Enum.TryParse(dbAuthMode, out SqlAuthenticationMode dbMode);
            _dbConnector = new DbConnector(dbServer, dbName, dbUser, dbPassword, dbMode);
            if (!_dbConnector.IsEmpty())
                Qex = QueryStart.WithDatabase(_dbConnector);
        }

        public NistStore(string connectionString)
        {
            _dbConnector = DbConnector.Parse(connectionString);
            if (!_dbConnector.IsEmpty())
                Qex = QueryStart.WithDatabase(_dbConnector);
        }


        public bool Exists
        {
            get { return Qex.AsAdmin().DatabaseExists(); }
        }

        public bool TablesExist
        {
            get { return Qex.AsAdmin().TableExists("History") && Qex.AsAdmin().TableExists(HashesTableName); }
        }

        public void AddHashes(IList<string> sha1Hashes)
        {
            // Only Sha1Hash is mapped, so ID is filled by the table's IDENTITY column. TableLock
            // locks the whole table for the duration of the copy.
            Qex.AsBulkCopy()
                .WithDestinationTableName(HashesTableName)
                .AddColumnMapping("Sha1Hash", "Sha1Hash")
                .WithBulkCopyOptions(SqlBulkCopyOptions.TableLock)
                .Execute(new SingleValueCustomDataReader<string>(sha1Hashes));
        }

        public int AddHistory(string nistFileName)
        {
            // Clearing every Completed flag first means only the row inserted next can become
            // completed, so a load that stops partway leaves the store reported as not configured.
            Qex.ReturnsNothing()
                .WithText($@"UPDATE[dbo].[History] SET Completed = 0")
                .WithTimeout(0).Execute();

            // Keeps the value within the nvarchar(50) column, e.g. a 60-character file name is
            // stored as its first 50 characters.
            if (nistFileName.Length > 50) nistFileName = nistFileName.Substring(0, 50);

            Qex.ReturnsNothing()
                .WithText($@"INSERT INTO [dbo].[History] ([NistFileName], [Completed], [CreatedTime]) VALUES(@NistFileName, @Completed, @CreatedTime)")
                .WithTimeout(0)
                .AddStringParameter("@NistFileName", nistFileName)
                .AddBoolParameter("@Completed", false)
                .AddDateTimeParameter("@CreatedTime", DateTime.UtcNow)
                .Execute();

            // The highest ID is taken as the row just inserted; the caller passes it back to
            // SetHistoryCompleted.
            return Qex.ReturnsScalar<int>()
                .WithText($@"SELECT MAX(ID) FROM [dbo].[History]")
                .WithTimeout(0)
                .Execute();
        }

        public void AddIndexes()
        {
            string fgName = GetFileGroupName();

            // The clustered primary key on ID turns the table created by CreateHashesTable into a
            // clustered table. This statement runs unconditionally, while the index below is only
            // created when missing.
            var primaryKeySql = $@"
ALTER TABLE [dbo].[EdaNsrlHashes] ADD CONSTRAINT [PK_EdaNsrlHashes] PRIMARY KEY CLUSTERED
([ID] ASC) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF,
ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [{fgName}]
";
            Qex.ReturnsNothing()
                .WithText(primaryKeySql)
                .WithTimeout(0).Execute();

            // The sys.indexes check makes this statement a no-op when IX_EdaNsrlHashes_Sha1Hash
            // already exists.
            var indexSql = $@"
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[EdaNsrlHashes]') AND name = N'IX_EdaNsrlHashes_Sha1Hash')
CREATE NONCLUSTERED INDEX [IX_EdaNsrlHashes_Sha1Hash] ON [dbo].[EdaNsrlHashes]
([Sha1Hash] ASC) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF,
    IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [{fgName}]
";
            Qex.ReturnsNothing()
                .WithText(indexSql)
                .WithTimeout(0)
                .Execute();
        }

        public void DeleteDuplicates()
        {
            // Rows are numbered within each Sha1Hash group and every row numbered above 1 is
            // deleted by ID. For example, a hash stored in 3 rows loses 2 and keeps 1.
            string query =
                @"WITH CTE AS (
                    SELECT 
                        *,
                        ROW_NUMBER() OVER (PARTITION BY Sha1Hash ORDER BY (SELECT Sha1Hash)) AS row_num
                    FROM 
                        [dbo].[EdaNsrlHashes] 
                ) 
                DELETE H FROM [EdaNsrlHashes] H
                JOIN CTE ON H.ID = CTE.ID
                AND CTE.row_num >1";
            Qex.ReturnsNothing()
                .WithText(query)
                .WithTimeout(0)
                .Execute();
        }

        public void CreateNistStore()
        {
            string databaseName = _dbConnector.Database;

            // For an existing database the NIST filegroup and file are added. The new-database
            // branch does not add them itself, so GetFileGroupName below decides where the tables
            // go.
            if (Qex.AsAdmin().DatabaseExists())
                CreateNistFilegroupAndFile();
            else
            {
                Log.Info($"[NISTStore] Creating NIST database: {databaseName}");
                var fileName = "EDA_NIST";
                Qex.AsAdmin().CreateDatabase();
                var recoveryMode = $@"ALTER DATABASE {QuoteName(databaseName)} SET RECOVERY SIMPLE";
                Qex.ReturnsNothing().WithText(recoveryMode).Execute();
                // Growth is set on the logical file named "EDA_NIST", which is given directly and
                // is not derived from databaseName.
                var alterFileSize = $@"ALTER DATABASE {QuoteName(databaseName)} MODIFY FILE (NAME='{fileName}', FILEGROWTH=100MB)";
                Qex.ReturnsNothing().WithText(alterFileSize).Execute();
            }
            // Read after any filegroup creation above, so both tables land on NIST if it now
            // exists.
            var fgName = GetFileGroupName();
            try
            {
                var history = $@"
CREATE TABLE [dbo].[History] (
  [ID] [int] IDENTITY(1,1) NOT NULL,
  [NistFileName] [nvarchar](50) NOT NULL CONSTRAINT [DF_History_NistFileName]  DEFAULT (''),
  [Completed] [bit] NOT NULL CONSTRAINT [DF_History_Completed]  DEFAULT ((0)),
  [CreatedTime] [datetime] NULL,
CONSTRAINT [PK_History] PRIMARY KEY CLUSTERED ([ID] ASC)
  WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) 
  ON [{fgName}]
) ON [{fgName}]
";
                
                Qex.ReturnsNothing()
                    .WithText(history)
                    .WithTimeout(0)
                    .Execute();
            }
            catch (DbException ex)
            {
                // Failures are logged as warnings rather than thrown, so running this against a
                // database that already has the tables still completes.
                Log.Warning("Create History table failed, possibly because it already exists: " + ex.ToLogMessage());
            }

            try
            {
                CreateHashesTable(fgName);
            }
            catch (DbException ex)
            {
                Log.Warning("[NISTStore] Create EdaNsrlHashes table failed, possibly because it already exists: " +
                            ex.ToLogMessage());
            }
        }

        public bool GetIsNistConfigured()
        {
            try
            {
                // Reads Completed from the newest History row. A null Qex or any DbException
                // yields false.
                return Qex?.ReturnsScalar<bool>()
                    .WithText($"SELECT TOP 1 Completed FROM dbo.[History] ORDER BY ID DESC")
                    .WithTimeout(0)
                    .Execute() ?? false;
            }
            catch (DbException)
            {
                return false;
            }
        }

        public DateTime? GetNistLastLoadedDate()
        {
            try
            {
                // CreatedTime holds the UTC time that AddHistory wrote, so callers must convert it
                // for local display.
                return Qex?.ReturnsScalar<DateTime?>()
                    .WithText($"SELECT TOP 1 CreatedTime FROM dbo.[History] ORDER BY ID DESC")
                    .WithTimeout(0)
                    .Execute();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string GetNistLastLoadedFileName()
        {
            try
            {
                return Qex?.ReturnsScalar<string>()
                           .WithText($"SELECT TOP 1 NistFileName FROM dbo.[History] ORDER BY ID DESC")
                           .WithTimeout(0)
                           .Execute() ??
                       string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public long GetTotalHashesLoaded()
        {
            if (Qex == null) return 0;

            try
            {
                // Sums row_count for index_id 0 (heap) or 1 (clustered index), counting each row
                // once whether or not nonclustered indexes exist, without scanning the table.
                return Qex?.ReturnsScalar<long>().WithText(@"
SELECT SUM(row_count) 
FROM sys.dm_db_partition_stats 
WHERE object_id = OBJECT_ID('EdaNsrlHashes') 
  AND index_id < 2
")
                    .WithTimeout(0)
                    .Execute() ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public void RefreshSchema()
        {
            // Drops and recreates the hashes table empty and without keys, which AddIndexes adds
            // later; History is not touched.
            if (Qex.AsAdmin().TableExists(HashesTableName))
            {
                var dropHashesTable = $@"DROP TABLE [dbo].[EdaNsrlHashes]";
                Qex.ReturnsNothing()
                    .WithText(dropHashesTable)
                    .WithTimeout(0)
                    .Execute();
            }

            string fgName = GetFileGroupName();
            CreateHashesTable(fgName);
        }

        public void SetHistoryCompleted(int id)
        {
            // Sets Completed only on the given row, which GetIsNistConfigured then reads as the
            // newest row's flag.
            Qex.ReturnsNothing()
                .WithText($"UPDATE [dbo].[History] SET [Completed] = @Completed WHERE ID = @ID")
                .WithTimeout(0)
                .AddBoolParameter("@Completed", true)
                .AddIntParameter("@ID", id)
                .Execute();
        }

        public bool TestDbConnection()
        {
            if (Qex == null)
                return false;

            try
            {
                return Qex.AsAdmin()
                    .TestConnection(true).CanConnect;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void CreateHashesTable(string fileGroupName)
        {
            var hashes = $@"
CREATE TABLE [dbo].[{HashesTableName}] (
  [ID] [int] IDENTITY(1,1) NOT NULL,
  [Sha1Hash] [char](40) NOT NULL
) ON [{fileGroupName}]
";
            Qex.ReturnsNothing()
                .WithText(hashes)
                .WithTimeout(0)
                .Execute();
        }

        private void CreateNistDbFile()
        {
            var dbName = string.Empty;
            var dbFilePath = string.Empty;
            try
            {
                // type = 0 selects data (rows) files, and ordering by file_id picks the lowest
                // one.
                var curDbPathQuery = @"select top 1 physical_name from sys.database_files where type=0 order by file_id";
                var curDbPath = Qex.ReturnsScalar<string>().WithText(curDbPathQuery).WithTimeout(0).Execute();
                if (curDbPath == null)
                {
                    Log.Warning("[NISTStore] No DB File Path returned when trying to create NIST DB file.");
                    return;
                }
                
                dbName = _dbConnector.Database;
                // The new file sits beside the current data file, e.g. "D:\Data\Cases.mdf" in
                // database Cases gives "D:\Data\Cases_NIST.ndf".
                dbFilePath = Path.Combine(Path.GetDirectoryName(curDbPath), $"{dbName}_NIST.ndf");
                // Apostrophes in the path are doubled for the string literal, and the database
                // name is bracket-quoted by QuoteName.
                var addFileQuery = $"ALTER DATABASE {QuoteName(dbName)} ADD FILE ( NAME = [NIST_FILE], FILENAME = '{dbFilePath.Replace("'", "''")}', SIZE = 100MB, FILEGROWTH = 100MB) TO FILEGROUP [NIST]";
                Qex.ReturnsNothing().WithText(addFileQuery).WithTimeout(0).Execute();
            }
            catch (Exception ex)
            {
                Log.Warning($"[NISTStore] Error creating NIST DB file: Database: {dbName}, DB File Path: {dbFilePath}, error message: " + ex.ToLogMessage());
            }
        }

        private void CreateNistFilegroupAndFile()
        {
            Log.Info("[NISTStore] Creating NIST Filegroup and file.");
            var dbName = _dbConnector.Database;
            try
            {
                var dataSpaceId = Qex.ReturnsScalar<int>()
                                      .WithText($"select data_space_id from sys.filegroups where name = 'NIST'")
                                      .WithTimeout(0).Execute();
                // A result of 0 is treated as no NIST filegroup. When the filegroup exists, a file
                // is added only if it has none, and the method returns without creating the
                // filegroup again.
                if (dataSpaceId != 0)
                {
                    var checkFileExists = "select count(*) from sys.database_files where data_space_id = " + dataSpaceId;
                    var fileCount = Qex.ReturnsScalar<int>().WithText(checkFileExists).WithTimeout(0).Execute();
                    if (fileCount == 0)
                        CreateNistDbFile();
                    return;
                }

                var fileGroup = "ALTER DATABASE " + QuoteName(dbName) + " ADD FILEGROUP [NIST]";
                Qex.ReturnsNothing().WithTimeout(0).WithText(fileGroup).Execute();
                CreateNistDbFile();
            }
            catch (Exception ex)
            {
                Log.Warning("[NISTStore] Error creating NIST Filegroup and DB file: Database: " + dbName +
                            ", error message: " + ex.ToLogMessage());
            }
        }

        private string GetFileGroupName()
        {
            var fgName = Qex.ReturnsScalar<string>().WithTimeout(0)
                .WithText("select name from sys.filegroups where name = 'NIST'")
                .Execute();
            // Any non-empty name found maps to "NIST"; null or empty maps to "PRIMARY".
            return string.IsNullOrEmpty(fgName) ? "PRIMARY" : "NIST";
        }

        private static string QuoteName(string name)
        {
            // Wraps the name in brackets and doubles closing brackets, e.g. "a]b" becomes
            // "[a]]b]".
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }
        
    }
}
