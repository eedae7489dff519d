/*
 * Writes a batch of crawled file records to the InventoryItems table in one SQL transaction and
 * returns how many rows were actually inserted. WriteItems formats each CrawledFile into a row of
 * a VALUES list, places the list into the insert script, and runs it as a scalar query. The script
 * skips rows whose SourceId, DirectoryId and Filename already exist, then sets each new row's Hid
 * to the root plus its own Id, and its InventoryPid and FamilyPid to that Id. It also adds the
 * insert count to the Sources row. When the query fails, LogException logs the error and, if
 * enabled, the blocking SQL of a deadlock before the exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Text;

using IXVARO.Eda.Models;

using VELMELIA.Logging;
using VELMELIA.GenUtils.Sql;

namespace IXVARO.Eda.Processes.Inventory
{
    /// <summary>
    /// A class that contains the logic to write bulk inventory items to the database.
    /// </summary>
    public sealed class InventoryWriter
    {
        #region PrivateVariables

        /// <summary>
        ///   The SQL inserts to write to the database.
        /// </summary>
        private const string CoreInsertSql = @"
BEGIN TRANSACTION

DECLARE @Inserted table (Id int);
DECLARE @HidRoot hierarchyid = hierarchyid::GetRoot();
DECLARE @HidRootString nvarchar(20) = @HidRoot.ToString();

SET NOCOUNT ON

;WITH val AS (
    SELECT * FROM (
        VALUES
            {0}
        ) AS col (
            [SourceId], [CustodianId], [DirectoryId], [Uuid], [Filename], 
            [Size], [FsAttributes], [FsCreated], [FsLastMod], [FsLastAccessed],
            [FileType], [FileTypeDesc], [MimeType], [FileCat], [IdentStatus], 
            [DocUri], [Hid], [FamilyCount], [FamilySize]
        )
    )
    INSERT INTO [dbo].[InventoryItems] (
                [SourceId], [CustodianId], [DirectoryId], [Uuid], [Filename], 
                [Size], [FsAttributes], [FsCreated], [FsLastMod], [FsLastAccessed],
                [FileType], [FileTypeDesc], [MimeType], [FileCat], [IdentStatus], 
                [DocUri], [Hid], [FamilyCount], [FamilySize]
            )
    OUTPUT INSERTED.[Id] INTO @Inserted
    SELECT * FROM val
    WHERE NOT EXISTS (SELECT 1 FROM [dbo].[InventoryItems] ii WHERE ii.[SourceId] = val.[SourceId] AND ii.[DirectoryId] = val.[DirectoryId] AND ii.[Filename] = val.[Filename]
)
DECLARE @InsertCount INT = @@ROWCOUNT;
IF (@InsertCount > 0)
BEGIN
    UPDATE ii
    SET [Hid]=CAST(@HidRootString + CAST(ii.[Id] AS varchar(20)) + '/' AS hierarchyid) 
    , [InventoryPid]=ii.[Id], [FamilyPid]=ii.[Id]
    FROM [dbo].[InventoryItems] ii
    JOIN @Inserted i ON ii.[Id] = i.[Id]

    UPDATE [dbo].[Sources]
    SET [Inventoried]=[Inventoried]+@InsertCount WHERE [Id]={1};
END
SELECT @InsertCount;

COMMIT TRANSACTION
";
        private const string CoreInsertValuesSql = "({0}, {1}, {2}, '{3}', N'{4}', {5}, {6}, {7}, {8}, {9}, {10}, '{11}', '{12}', {13}, {14}, '{15}', @HidRoot, 0, 0)";

        #endregion

        #region PublicProperties

        /// <summary>
        /// The parent case from which this instance is accessing database connectivity and methods.
        /// </summary>
        private IEdaCase ParentCase { get; set; }


        #endregion

        #region Constructor

        /// <summary>
        ///   Initializes a new instance of the <see cref="InventoryWriter" /> class.
        /// </summary>
        /// <param name="edaCase">A reference to the parent Eda Case object.</param>
        public InventoryWriter(IEdaCase edaCase)
        {
            ParentCase = edaCase;
        }

        #endregion


        #region PublicMembers

        /// <summary>
        /// Processes all of the items, usually into the database...
        /// </summary>
        /// <returns>The number of new records written.</returns>
        public int WriteItems(List<CrawledFile> items)
        {
            // An empty list returns 0 without a database call, which also keeps the later items[0]
            // access valid.
            if (items.Count == 0) return 0;

            var sbValues = new StringBuilder();
            // The separator is empty before the first row and "," afterwards, so rows join as
            // "row1" then ",row2" on the next line.
            string comma = string.Empty;
            foreach (var i in items)
            {
                // sort out the uuid
                string uuid = string.IsNullOrWhiteSpace(i.Uuid) ? Guid.NewGuid().ToString() : i.Uuid;
                // Escaped once and reused for both the Filename and DocUri columns.
                string escapedFilename = i.Filename.EscapeSqlString();
                // IdentStatus is 1 when FileType is above 0, otherwise 0; DocUri is the escaped
                // name plus ":0", so "a.txt" becomes 'a.txt:0'.
                sbValues.Append(comma).AppendLine(string.Format(CoreInsertValuesSql,
                    i.SourceId, i.CustodianId, i.DirectoryId, uuid.EscapeSqlString(), escapedFilename, i.FileSize, i.Attributes,
                    i.Created.ToSqlDateSqlString(), i.LastMod.ToSqlDateSqlString(), i.LastAccessed.ToSqlDateSqlString(),
                    i.FileType, i.FileTypeDesc.EscapeSqlString(), i.MimeType.EscapeSqlString(), i.FileCat,
                    i.FileType > 0 ? 1 : 0,
                    escapedFilename + ":0"));
                if (comma.Length == 0) comma = ",";
            }
            // Only the first item's SourceId fills {1}, so only that source's Inventoried counter
            // is increased.
            var sql = String.Format(CoreInsertSql, sbValues, items[0].SourceId);

            int writeCount;
            try
            {
                // The scalar is @InsertCount from the script's final SELECT.
                writeCount = QueryStart.WithDatabase(ParentCase.Connector).ReturnsScalar<int>()
                    .WithText(sql).WithTimeout(ParentCase.Properties.CommandTimeout).Execute();
            }
            catch (Exception ex)
            {
                LogException(ex);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }

            // The count can be lower than items.Count: with 10 items, 3 of them already stored, 7
            // is reported.
            Log.Info("Batch complete - new records written: " + writeCount);
            return writeCount;
        }

        #endregion

        #region PrivateMembers

        /// <summary>
        /// Logs the exception to the exception model and if configured to do so, logs additional information for SQL deadlocks.
        /// </summary>
        /// <param name="exception">The exception to log.</param>
        private void LogException(Exception exception)
        {
            Log.Error(exception.ToLogMessage());

            // The extra deadlock query runs only when the case property is set and the exception
            // is a SQL deadlock.
            if (!ParentCase.Properties.ExceptionLoggingForSqlDeadlocks) return;
            if (!exception.IsSqlDeadLockException()) return;

            try
            {
                // Reads the most recent SQL text of sessions that block other sessions, using the
                // server's dynamic management views.
                string msg = QueryStart.WithDatabase(ParentCase.Connector).ReturnsScalar<string>()
                    .WithText(@"
SELECT DISTINCT
    TheBlockingSQL.text AS [The blocking SQL]
FROM sys.dm_exec_connections AS Conns
    INNER JOIN sys.dm_exec_requests AS BlockedReqs
ON Conns.session_id = BlockedReqs.blocking_session_id
    INNER JOIN sys.dm_os_waiting_tasks AS w
ON BlockedReqs.session_id = w.session_id
    CROSS APPLY sys.dm_exec_sql_text(Conns.most_recent_sql_handle) AS TheBlockingSQL
").Execute();

                if (msg != null)
                    Log.Warning("SQL deadLock encountered. Blocking SQL is \n{0}", Convert.ToString(msg));
            }
            catch (Exception ex)
            {
                // A failure of this query is only logged as a warning, so the caller still gets
                // the original exception rethrown by WriteItems.
                Log.Warning("... Exception encountered attempting to retrieve blocking sql: {0}", ex);
            }
        }

        #endregion
    }
}
