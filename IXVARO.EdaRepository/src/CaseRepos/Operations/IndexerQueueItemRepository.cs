/*
 * Reads and writes two SQL Server work queues for indexing: IndexerQueueItems holds inventory
 * items to add to an index store, and IndexerDeleteQueueItems holds entries to remove. Items enter
 * the add queue with IndexStorageId -1 and are claimed in blocks by
 * AssignQueueItemsToIndexStorage. GetItemDataToBeIndexed then reads them back with their joined
 * metadata, and RemoveFromIndexerQueue deletes them by inventory id. Several queries share a
 * placeholder line that is replaced by a process-session filter when procSessId is positive. All
 * statements run through the one QueryExecutor given to the constructor; TOP limits are formatted
 * into the SQL text, and other values are passed as parameters.
 */
namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    using VELMELIA.GenUtils.Extensions;
    using VELMELIA.GenUtils.Sql;
    using VELMELIA.Logging;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using IXVARO.EdaData.Indexing;
    using IXVARO.EdaData.Inventory;
    using IXVARO.EdaData.Queues;
    using System;
    using System.Data.Common;

    /// <summary>
    /// Holds no state besides the executor, so each method is a self-contained round trip, and a
    /// batched method sends one statement per batch.
    /// </summary>
    internal sealed class IndexerQueueItemRepository : IIndexerQueueItemRepository
    {
        /// <summary>
        /// Marker line in the SQL templates. It is swapped for QueueByProcSessWhereClause when
        /// procSessId &gt; 0 and for an empty string otherwise. With procSessId 0, the query
        /// therefore spans every session.
        /// </summary>
        private const string QueueByProcSessPlaceholder = "--QueueByProcSessWhereClause--";
        /// <summary>
        /// Starts with AND, so it may only follow an existing WHERE condition in each template.
        /// </summary>
        private const string QueueByProcSessWhereClause = @"
      AND [ProcSessId] = @ProcSessId 
";
        private readonly QueryExecutor Qex;

        internal IndexerQueueItemRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        public bool AnyPendingItemsInQueue(int procSessId)
        {
            const string sql =
@"
SELECT CASE WHEN EXISTS(
    SELECT 1 
    FROM [dbo].[IndexerQueueItems] WITH(NOLOCK)
    WHERE [IndexStorageId] = -1
--QueueByProcSessWhereClause--
) THEN 1 ELSE 0 END AS IsEmpty;
";
            var cmdText = sql.Replace(QueueByProcSessPlaceholder, procSessId > 0 ? QueueByProcSessWhereClause : "");

            // @ProcSessId is always added, even when the filter line was removed and the query
            // never references it.
            int isEmpty = Qex.ReturnsScalar<int>().WithText(cmdText)
                .AddIntParameter("@ProcSessId", procSessId).Execute();

            // The CASE yields 1 when at least one row with IndexStorageId -1 (optionally in the
            // given session) exists, so the method returns true exactly when unassigned items
            // remain, whatever the column alias says.
            return isEmpty > 0;
        }

        public int AssignQueueItemsToIndexStorage(int indexStorageId, int numberOfItemsToAssign, int procSessId)
        {
            const string sql =
@"
UPDATE TOP ({0}) [dbo].[IndexerQueueItems]
SET [IndexStorageID] = @indexStorageId
WHERE [IndexStorageId] = -1
--QueueByProcSessWhereClause--
";
            // The count is formatted into the text because TOP takes it here as a literal:
            // numberOfItemsToAssign 500 gives "UPDATE TOP (500)". The placeholder is replaced
            // before string.Format so that the braces of {0} are the only format item in the text.
            var cmdText = string.Format(sql.Replace(QueueByProcSessPlaceholder, procSessId > 0 ? QueueByProcSessWhereClause : ""), numberOfItemsToAssign.ToString());

            // UPDATE TOP has no ORDER BY, so which unassigned rows are claimed is left to the
            // server. The method returns the int that Execute produces.
            return Qex.ReturnsNothing().WithText(cmdText)
                .AddIntParameter("@indexStorageId", indexStorageId)
                .If(procSessId > 0, c => c.AddIntParameter("@ProcSessId", procSessId))
                .Execute();
        }

        /// <summary>
        /// Removes delete-queue rows with a negative store or an IndexId of zero or below. Rows
        /// written by QueueForIxvaroDelete carry IndexId -1, so they match this condition too.
        /// </summary>
        public int ClearInvalidItemsFromDeleteQueueItems()
        {
            const string cmdText =
@"DELETE FROM [dbo].[IndexerDeleteQueueItems] WHERE [IndexStorageId]<0 OR [IndexId]<=0";

            return Qex.ReturnsNothing().WithText(cmdText)
                .Execute();
        }

        public ICollection<IndexerDeleteQueueItem> GetIndexerDeleteQueueItems(int indexStorageId, int maxNumberToRetrieve)
        {
            const string sql =
@"
SELECT TOP {0} Id, IndexId, IndexStorageId, IndexedFile, ProcSessId
FROM IndexerDeleteQueueItems
WHERE IndexStorageId = @indexStorageId";
            // TOP without parentheses takes the formatted number directly. No ORDER BY is given,
            // so which rows come back is up to the server.
            var cmdText = string.Format(sql, maxNumberToRetrieve.ToString());

            return Qex.ReturnsCollection(ParseIndexerDeleteQueueItem)
                .WithText(cmdText)
                .AddIntParameter("@indexStorageId", indexStorageId)
                .Execute();
        }

        public IList<int> GetIndexesWithPendingItems()
        {
            // The CTE takes the union of storage ids from both queues, so a store appears if it
            // has adds, deletes, or both. Unassigned add rows contribute -1 to the result.
            const string cmdText =
@"
;WITH cte AS
(
	SELECT [IndexStorageID] FROM [dbo].[IndexerQueueItems]
	UNION
	SELECT [IndexStorageId] AS IdxCnt FROM [dbo].[IndexerDeleteQueueItems]
)
SELECT DISTINCT [IndexStorageId]
FROM cte
";
            return Qex.ReturnsCollection<int>().WithText(cmdText).Execute();
        }

        /// <summary>
        /// Each row joins the queue entry to its inventory, content, email, appointment and
        /// document rows. Because all joins are LEFT OUTER, a queue row whose inventory item is
        /// missing still comes back with null columns, and ParseIndexerItem turns it into an error
        /// item.
        /// </summary>
        public ICollection<IndexerItem> GetItemDataToBeIndexed(int indexStorageId, int procSessId, int maxAttempts, int numberOfItemsToRetrieve)
        {
            const string sql =
@"
SELECT TOP {0} iqi.[InventoryId], iqi.[Attempts], ci.[Content], ci.[FileStorage], ci.[ContentSize]
    , ii.[CustodianId], ii.[Filename], ii.[FileType], ii.[FileTypeDesc], ii.[Size], ii.[FsCreated], ii.[FsLastMod], ii.[DateFilterLowerBound], ii.[DateFilterUpperBound], ii.[IsCompound], ii.[IsCompoundChild], ii.[CompositeName], ii.[DirectoryId], ii.[SourceId]
    , e.[Subject], e.[Sent], e.[From] AS EmailFrom, e.[Domain], e.[To] AS EmailTo, e.[CC] AS EmailCC, e.[BCC] AS EmailBCC, e.[MsgClass], e.[Headers]
    , eapp.[Organizer] AS ApptFrom, eapp.[Required] AS ApptTo, eapp.[Optional] AS ApptCC, eapp.[Resources] AS ApptBCC
    , edoc.[DocTitle], edoc.[DocSubject], edoc.[DocOrganization], edoc.[DocApplicationName], edoc.[DocCreated], edoc.[DocAuthor], edoc.[DocKeywords], edoc.[DocLastAuthor], edoc.[DocComments], edoc.[DocCategory], edoc.[DocLastMod], edoc.[DocLastPrint]
FROM [dbo].[IndexerQueueItems] iqi
LEFT OUTER JOIN [dbo].[InventoryItems] ii ON ii.[Id] = iqi.[InventoryId]
LEFT OUTER JOIN [dbo].[ContentItems] ci ON ci.[InventoryId] = iqi.[InventoryId]
LEFT OUTER JOIN [dbo].[Emails] e ON e.[InventoryId] = iqi.[InventoryId]
LEFT OUTER JOIN [dbo].[EmailAppointments] eapp ON eapp.[InventoryId] = iqi.[InventoryId]
LEFT OUTER JOIN [dbo].[EDocuments] edoc ON edoc.[InventoryId] = iqi.[InventoryId]
WHERE iqi.[IndexStorageID] = @indexStorageId 
--QueueByProcSessWhereClause--
  AND iqi.[Attempts] < @maxAttempts
ORDER BY iqi.[InventoryId]
";
            // Same order as in AssignQueueItemsToIndexStorage: fill the session placeholder first,
            // then format the TOP count.
            var cmdText = string.Format(sql.Replace(QueueByProcSessPlaceholder, procSessId > 0 ? QueueByProcSessWhereClause : ""), numberOfItemsToRetrieve.ToString());

            return Qex.ReturnsCollection(ParseIndexerItem).WithText(cmdText)
                .AddIntParameter("@indexStorageId", indexStorageId)
                .AddIntParameter("@maxAttempts", maxAttempts)
                .AddIntParameter("@ProcSessId", procSessId)
                .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                .WithEstimatedNumberReturnedRows(numberOfItemsToRetrieve).Execute();
        }

        /// <summary>
        /// Returns bare queue rows for one store, without the session filter or any joined
        /// metadata, ordered by InventoryId like GetItemDataToBeIndexed.
        /// </summary>
        public ICollection<IndexerQueueItem> GetItemsToBeIndexed(int indexStorageId, int maxAttempts, int numberOfItemsToRetrieve)
        {
            const string sql =
@"
        SELECT TOP {0} [InventoryId], [IndexStorageId], [Attempts], [ErrorMessages], [Pending], [ProcSessId]
        FROM [dbo].[IndexerQueueItems]
        WHERE IndexStorageID = @indexStorageId AND Attempts < @maxAttempts
        ORDER BY InventoryId
        ";
            var cmdText = string.Format(sql, numberOfItemsToRetrieve.ToString());

            return Qex.ReturnsCollection(ParseIndexerQueueItem).WithText(cmdText)
                .AddIntParameter("@indexStorageId", indexStorageId)
                .AddIntParameter("@maxAttempts", maxAttempts)
                .WithEstimatedNumberReturnedRows(numberOfItemsToRetrieve)
                .Execute();
        }

        /// <summary>
        /// Counts every row in the add queue, assigned to a store or not.
        /// </summary>
        public int NumberOfPendingAdds()
        {
            const string cmdText = "SELECT COUNT(*) AS IdxCnt FROM [dbo].[IndexerQueueItems]";

            return Qex.ReturnsScalar<int>().WithText(cmdText)
                .Execute();
        }

        public int NumberOfPendingAdds(int indexStorageID)
        {
            const string cmdText =
@"
SELECT COUNT(*) AS IdxCnt 
FROM [dbo].[IndexerQueueItems]
WHERE [IndexStorageID] = @IndexStorageId
";

            return Qex.ReturnsScalar<int>().WithText(cmdText)
                .AddIntParameter("@IndexStorageId", indexStorageID)
                .Execute();
        }

        public int NumberOfPendingRemoves()
        {
            const string cmdText = "SELECT COUNT(*) AS IdxCnt FROM [dbo].[IndexerDeleteQueueItems]";

            return Qex.ReturnsScalar<int>().WithText(cmdText)
                .Execute();
        }

        public int NumberOfPendingRemoves(int indexStorageID)
        {
            const string cmdText =
@"
SELECT COUNT(*) AS IdxCnt 
FROM [dbo].[IndexerDeleteQueueItems]
WHERE [IndexStorageId] = @IndexStorageId
";

            return Qex.ReturnsScalar<int>().WithText(cmdText)
                .AddIntParameter("@IndexStorageId", indexStorageID)
                .Execute();
        }

        /// <summary>
        /// Only inventory items that already carry an IndexId &gt; 0 are queued. Their store id
        /// comes from the inventory row, not from the caller, and ids with no index entry are
        /// skipped silently.
        /// </summary>
        public void QueueForDelete(IEnumerable<int> inventoryIds, int queueBatchSize, int procSessId)
        {
            foreach (var batchedInventoryIds in inventoryIds.Batch(queueBatchSize))
            {
                const string queueSql =
@"
INSERT INTO [dbo].[IndexerDeleteQueueItems] ( [IndexId], [IndexStorageID], [ProcSessId] ) 
SELECT II.[IndexId], II.[IndexStorageId], @ProcSessId
FROM [dbo].[InventoryItems] II WITH (NOLOCK) 
    JOIN @InventoryIds IDS ON II.[Id] = IDS.[Value]
WHERE II.[IndexId] > 0;
";
                Qex.ReturnsNothing().WithText(queueSql)
                    .AddOrUpdateIntListParameter("@InventoryIds", batchedInventoryIds)
                    .AddOrUpdateIntParameter("@ProcSessId", procSessId)
                    .Execute();
            }
        }

        public void QueueForDelete(IEnumerable<InventoryItemIndexInfo> indexInfos, int queueBatchSize, int procSessId)
        {
            foreach (var idx in indexInfos.Select(x => x.IndexStorageId).Distinct().ToList())
            {
                // use list, as IEnumerable <-> linq deferred (lazy) evaluation maybe leads to undesired behavior (closure referencing i.e. used in the .Where clause below)
                foreach (var batchedIndexIds in indexInfos.Where(x => x.IndexStorageId == idx).Select(x => x.IndexId).Batch(queueBatchSize))
                {
                    const string queueSql =
@"
INSERT INTO [dbo].[IndexerDeleteQueueItems] ( [IndexId], [IndexStorageID], [ProcSessId] ) 
SELECT IDS.[Value], @IndexStorageId, @ProcSessId
FROM @IndexIds IDS
";
                    Qex.ReturnsNothing().WithText(queueSql)
                        .AddOrUpdateIntListParameter("@IndexIds", batchedIndexIds)
                        .AddOrUpdateIntParameter("@IndexStorageId", idx)
                        .AddOrUpdateIntParameter("@ProcSessId", procSessId)
                        .Execute();
                }
            }
        }

        /// <summary>
        /// Queues removals by indexed file name rather than by index id, so every row gets IndexId
        /// -1 and is told apart by IndexedFile.
        /// </summary>
        public void QueueForIxvaroDelete(int indexStorageId, List<string> indexedFiles, int queueBatchSize, int procSessId)
        {
            const string queueSql =
@"
INSERT INTO [dbo].[IndexerDeleteQueueItems] ([IndexId], [IndexStorageId], [IndexedFile], [ProcSessId])
SELECT @IndexId, @IndexStorageId, [Value], @ProcSessId
FROM @IndexedFiles
";
            // The command and its scalar parameters are built once, and only the file list changes
            // between batches.
            var cmd = Qex.ReturnsNothing().WithText(queueSql)
                .AddIntParameter("@IndexId",    -1)
                .AddIntParameter("@IndexStorageId", indexStorageId)
                .AddIntParameter("@ProcSessId", procSessId);

            foreach (var batchedIndexedFiles in indexedFiles.Batch(queueBatchSize))
            {
                // Sets the list parameter again on the same command for each batch. Each value is
                // sized as up to 4000 characters.
                cmd.AddOrUpdateStringListParameter("@IndexedFiles", batchedIndexedFiles, 4000);
                cmd.Execute();
            }
        }

        /// <summary>
        /// Copies every inventory item whose IndexStorageId is -1 into the add queue. The storage
        /// id stays -1 there, so the rows wait for AssignQueueItemsToIndexStorage.
        /// </summary>
        public void QueueItemsForIndexer(int procSessId)
        {
            const string queueSql =
@"
INSERT INTO [dbo].[IndexerQueueItems] ( [InventoryId], [IndexStorageID], [ProcSessId] ) 
SELECT [Id], [IndexStorageId], @ProcSessId
FROM [dbo].[InventoryItems] WITH(NOLOCK) WHERE IndexStorageId = -1
";
            Qex.ReturnsNothing().WithText(queueSql)
                .AddIntParameter("@ProcSessId", procSessId)
                .Execute();
        }

        /// <summary>
        /// Inserts the given ids straight into the add queue with store -1, without reading
        /// InventoryItems, so ids need not match existing inventory rows.
        /// </summary>
        public void QueueItemsForIndexer(IEnumerable<int> inventoryIds, int queueBatchSize, int procSessId)
        {
            foreach (var batchedInventoryIds in inventoryIds.Batch(queueBatchSize))
            {
                const string queueSql =
@"
INSERT INTO [IndexerQueueItems] ([InventoryId], [IndexStorageID], [ProcSessId])
SELECT IDS.[Value], -1, @ProcSessId
FROM @InventoryIds IDS
";
                Qex.ReturnsNothing().WithText(queueSql)
                    .AddOrUpdateIntListParameter("@InventoryIds", batchedInventoryIds)
                    .AddOrUpdateIntParameter("@ProcSessId", procSessId)
                    .Execute();
            }
        }

        public void RemoveFromIndexerDeleteQueue(IEnumerable<int> indexIds, int queueBatchSize)
        {
            foreach (var batchedIndexIds in indexIds.Batch(queueBatchSize))
            {
                // Matches on the queue row's own Id column, so the values passed must be
                // IndexerDeleteQueueItem.Id values rather than IndexId values.
                const string cmdText = "DELETE FROM [dbo].[IndexerDeleteQueueItems] WHERE [Id] IN (SELECT [Value] FROM @IndexIds)";

                Qex.ReturnsNothing().WithText(cmdText)
                    .AddOrUpdateIntListParameter("@IndexIds", batchedIndexIds)
                    .Execute();
            }
        }

        public void RemoveFromIndexerQueue(IEnumerable<int> inventoryIds, int queueBatchSize)
        {
            foreach (var batchedInventoryIds in inventoryIds.Batch(queueBatchSize))
            {
                const string cmdText = "DELETE FROM [dbo].[IndexerQueueItems] WHERE [InventoryId] IN (SELECT [Value] FROM @InventoryIds)";

                Qex.ReturnsNothing().WithText(cmdText)
                    .AddOrUpdateIntListParameter("@InventoryIds", batchedInventoryIds)
                    .Execute();
            }
        }

        /// <summary>
        /// Clears one store completely, so its items can be queued again from scratch.
        /// </summary>
        public void ResetItemsInIndex(int indexStorageID, string indexingActivityName)
        {
            // Statement order matters. The Exceptions delete finds its inventory rows through
            // IndexStorageId, and the final UPDATE sets that column to -1. Run the UPDATE first
            // and the subquery would match nothing, leaving the exceptions behind. Only exceptions
            // whose Activity equals indexingActivityName are removed.
            const string cmdText =
@"DELETE FROM [dbo].[IndexerQueueItems] WHERE IndexStorageID = @IndexStorageId;
DELETE FROM [dbo].[IndexerDeleteQueueItems] WHERE IndexStorageId = @IndexStorageId;
DELETE FROM [dbo].[Exceptions]
WHERE [InventoryId] IN (SELECT [Id] FROM [dbo].[InventoryItems] WHERE IndexStorageId = @IndexStorageId) 
    AND [Activity] = @Activity;
UPDATE [dbo].[InventoryItems] SET [IndexStatus] = 0, [IndexId] = 0, [IndexStorageId] = -1 WHERE IndexStorageId = @IndexStorageId;
";

            Qex.ReturnsNothing().WithText(cmdText)
                .AddIntParameter("@IndexStorageId", indexStorageID)
                .AddStringParameter("@Activity", indexingActivityName)
                .Execute();
        }

        private static IndexerDeleteQueueItem ParseIndexerDeleteQueueItem(DbDataReader reader)
        {
            var inventoryItem = new IndexerDeleteQueueItem
            {
                Id            = reader.GetInt32("Id"),
                IndexId       = reader.GetInt32("IndexId"),
                IndexStorageId = reader.GetInt32("IndexStorageId"),
                IndexedFile   = reader.GetStringNullable("IndexedFile"),
                ProcSessId    = reader.GetInt32("ProcSessId")
            };

            return inventoryItem;
        }

        private static IndexerItem ParseIndexerItem(DbDataReader r)
        {
            // Prefers the email column and falls back to the appointment column when the email
            // value is null or empty. For example, EmailFrom null with ApptFrom "x" gives "x", and
            // EmailFrom "" with ApptFrom null gives null.
            string GetEmailValue(DbDataReader g, string emailField, string apptField)
            {
                var email = g.GetStringNullable(emailField);
                return !string.IsNullOrEmpty(email) ? email : g.GetStringNullable(apptField);
            }

            // Set before the try so the catch can name the item. If reading InventoryId itself
            // throws, the error item reports -1.
            int inventoryId = -1;
            try
            {
                inventoryId = r.GetInt32("InventoryId");
                var custodianId = r.GetInt32Nullable("CustodianID");
                // A null CustodianId means the LEFT JOIN to InventoryItems found no row. Such an
                // item is returned as a data error with a fixed attempt count instead of throwing.
                if (custodianId == null)
                    return new IndexerItem
                    {
                        InventoryId   = inventoryId,
                        Attempts      = 88,
                        HasDataError  = true,
                        ErrorMessages = "Error locating InventoryItem for: " + inventoryId
                    };

                return new IndexerItem
                {
                    InventoryId     = inventoryId,
                    Attempts        = r.GetInt32("Attempts"),

                    Content         = r.GetString("Content", ""),
                    IsFileStorage   = r.GetBoolean("FileStorage", false),
                    ContentSize     = r.GetInt64("ContentSize", 0L),

                    CustodianID     = custodianId.Value,
                    Filename        = r.GetString("Filename"),
                    FileTypeID      = r.GetInt32("FileType"),
                    FileType        = r.GetString("FileTypeDesc"),
                    Size            = r.GetInt64("Size"),
                    FsCreated       = r.GetDateTimeNullable("FsCreated"),
                    FsLastMod       = r.GetDateTimeNullable("FsLastMod"),
                    DateLowerBound  = r.GetDateTimeNullable("DateFilterLowerBound"),
                    DateUpperBound  = r.GetDateTimeNullable("DateFilterUpperBound"),
                    IsCompound      = r.GetBoolean("IsCompound", false)      ? 1 : 0,
                    IsCompoundChild = r.GetBoolean("IsCompoundChild", false) ? 1 : 0,
                    CompositeName   = r.GetString("CompositeName"),
                    DirectoryID     = r.GetInt32("DirectoryId"),
                    SourceId        = r.GetInt32("SourceId"),

                    Subject         = r.GetStringNullable   ("Subject"),
                    Sent            = r.GetDateTimeNullable ("Sent"),
                    From            = GetEmailValue(r, "EmailFrom", "ApptFrom"),
                    FromDomain      = r.GetStringNullable   ("Domain"),
                    To              = GetEmailValue(r, "EmailTo",   "ApptTo"),
                    CC              = GetEmailValue(r, "EmailCC",   "ApptCC"),
                    BCC             = GetEmailValue(r, "EmailBCC",  "ApptBCC"),
                    MessageClass    = r.GetStringNullable("MsgClass"),
                    MessageHeaders  = r.GetStringNullable("Headers"),

                    DocTitle            = r.GetStringNullable   ("DocTitle"),
                    DocSubject          = r.GetStringNullable   ("DocSubject"),
                    DocOrganization     = r.GetStringNullable   ("DocOrganization"),
                    DocApplicationName  = r.GetStringNullable   ("DocApplicationName"),
                    DocCreated          = r.GetDateTimeNullable ("DocCreated"),
                    DocAuthor           = r.GetStringNullable   ("DocAuthor"),
                    DocKeywords         = r.GetStringNullable   ("DocKeywords"),
                    DocLastAuthor       = r.GetStringNullable   ("DocLastAuthor"),
                    DocComments         = r.GetStringNullable   ("DocComments"),
                    DocCategory         = r.GetStringNullable   ("DocCategory"),
                    DocLastMod          = r.GetDateTimeNullable ("DocLastMod"),
                    DocLastPrint        = r.GetDateTimeNullable ("DocLastPrint")
                };
            }
            catch (Exception ex)
            {
                // Any read or conversion failure becomes an error item carrying a shortened
                // exception message, so one bad row does not abort the whole result set.
                return new IndexerItem
                {
                    InventoryId   = inventoryId,
                    HasDataError  = true,
                    ErrorMessages = "Error while retreiving data for " + inventoryId + "  -> " + ex.ToLogMessage(20)
                };
            }
        }

        /// <summary>
        /// Maps a plain queue row. It uses the non-nullable string and boolean reads, unlike the
        /// delete-queue parser, which reads IndexedFile as nullable.
        /// </summary>
        private static IndexerQueueItem ParseIndexerQueueItem(DbDataReader reader)
        {
            var inventoryItem = new IndexerQueueItem
            {
                InventoryId    = reader.GetInt32("InventoryId"),
                IndexStorageId = reader.GetInt32("IndexStorageId"),
                Attempts       = reader.GetInt32("Attempts"),
                ErrorMessages  = reader.GetString("ErrorMessages"),
                Pending        = reader.GetBoolean("Pending"),
                ProcSessId     = reader.GetInt32("ProcSessId")
            };

            return inventoryItem;
        }
    }
}
