/*
 * Keeps the Indexes table in step with the storage ids used by inventory and indexer queues.
 * ConfigureIndexes creates a Ready row under an index root for each storage id in use that has
 * none. GetIndexAssignedStorageCounts reports how many items each storage slot carries.
 * QueueIndexesWithWork copies pending add and delete work into IndexOperationQueue, where the
 * queue repository hands it to workers. States are stored as enum names and parsed back by
 * IndexItemParser.
 */
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData;
using IXVARO.EdaData.Search;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    /// <summary>
    /// Stores one row per index storage slot in Indexes, with its path, state and IsIxvaroIndex flag,
    /// and fills the operation queue from pending indexer work.
    /// </summary>
    internal sealed class IndexRepository : IIndexRepository
    {
        /// <summary>
        /// Replaced in QueueIndexesWithWork by the session filter when procSessId &gt; 0, or
        /// removed otherwise, so zero or negative ids select every session.
        /// </summary>
        const string QueueByProcSessPlaceholder = "--QueueByProcSessWhereClause--";
        const string QueueByProcSessWhereClause
            = "\r\n      AND [ProcSessId] = @ProcSessId \r\n";
        readonly QueryExecutor Qex;

        internal IndexRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        /// <summary>
        /// New rows always start Ready; OUTPUT returns the stored row, which becomes the returned
        /// Index.
        /// </summary>
        public Index AddNewIndex(int storageId, string path, bool isIxvaroIndex = false)
        {
            var sql = @"
INSERT INTO [dbo].[Indexes] ([StorageId], [Path], [State], [IsIxvaroIndex])
OUTPUT INSERTED.[StorageId], INSERTED.[Path], INSERTED.[State], INSERTED.[IsIxvaroIndex]
VALUES (@StorageId, @Path, @State, @IsIxvaroIndex)
";
            var index = Qex.ReturnsScalar(IndexItemParser).WithText(sql)
                .AddIntParameter("@StorageId", storageId)
                .AddStringParameter("@Path", path)
                .AddStringParameter("@State", IndexStates.Ready.ToString())
                .AddBoolParameter("@IsIxvaroIndex", isIxvaroIndex)
                .Execute();
            return index;
        }

        /// <summary>
        /// Negative storage ids are skipped. Each id costs one GetIndex lookup, and a null result
        /// is taken as "no row", so existing rows keep their paths. Example: root "idx" and id 7
        /// give "idx" combined with "$7".
        /// </summary>
        public void ConfigureIndexes(string indexRoot)
        {
            var sql = @"
SELECT DISTINCT [IndexStorageId]
FROM [dbo].[InventoryItems]
WHERE [IndexStorageId] >= 0
";
            var storageIds = Qex.ReturnsCollection<int>(
                    r =>r.GetInt32("IndexStorageId"))
                .WithText(sql)
                .Execute();

            foreach (var storageId in storageIds)
            {
                var idx = GetIndex(storageId);
                if (idx == null)
                {
                    AddNewIndex(storageId, Path.Combine(
                        indexRoot, 
                        "$" + storageId.ToString()));
                }
            }
        }

        public IList<Index> GetAllIndexes()
        {
            var sql = @"
SELECT [StorageId], [Path], [State], [IsIxvaroIndex]
FROM [dbo].[Indexes]
";
            var indexes = Qex.ReturnsCollection(IndexItemParser).WithText(sql)
                .Execute();
            return indexes;
        }

        /// <summary>
        /// The join yields one row per matching inventory item, so an index appears once for each
        /// of the custodian's items stored in it.
        /// </summary>
        public IList<Index> GetAllIndexesForCustodian(int custodianId)
        {
            var sql = @"
SELECT IDX.[StorageId], IDX.[Path], IDX.[State], IDX.[IsIxvaroIndex]
FROM [dbo].[Indexes] IDX
    JOIN [dbo].[InventoryItems] II ON IDX.[StorageID] = II.[IndexStorageId]
WHERE II.[CustodianId] = @custodianId
";
            var indexes = Qex.ReturnsCollection(IndexItemParser).WithText(sql)
                .AddIntParameter("@custodianId", custodianId)
                .Execute();
            return indexes;
        }

        public Index GetIndex(int indexStorageId)
        {
            var sql = @"    
SELECT [StorageID], [Path], [State], [IsIxvaroIndex]
FROM [dbo].[Indexes]
WHERE [StorageID] = @indexStorageId
";
            var index = Qex.ReturnsScalar(IndexItemParser).WithText(sql)
                .AddIntParameter("@indexStorageId", indexStorageId)
                .Execute();
            return index;
        }

        public  System.Collections.Generic.ICollection<IndexStorageCount>
                GetIndexAssignedStorageCounts(int maxIndexes)
        {
            // The recursive gen CTE lists every slot from 0 to @MaxIndexes inclusive; MAXRECURSION
            // 0 lifts SQL Server's default limit of 100 levels. Counts from InventoryItems and
            // IndexerQueueItems are joined with UNION ALL and summed per slot. AssignedIndexId is
            // the slot id when an Indexes row exists, and -1 otherwise. Example: with maxIndexes
            // 2, slot 1 holding 4 inventory items, 1 queued item and an Indexes row gives (1, 1,
            // 5); an empty slot 2 gives (2, -1, 0). A negative maxIndexes still yields slot 0.
            var sql = @"
;WITH gen AS (
    SELECT 0 AS [StorageId]
    UNION ALL
    SELECT [StorageId]+1 FROM gen WHERE [StorageId]+1<=@MaxIndexes
)
,IdxCounts (IndexStorageId, Total)
AS (
    SELECT II.[IndexStorageId], COUNT(*)
    FROM [dbo].[InventoryItems] II
    WHERE II.[IndexStorageId] > -1 
    GROUP BY II.[IndexStorageId]
    UNION ALL
    SELECT IQ.[IndexStorageId], COUNT(*)
    FROM [dbo].[IndexerQueueItems] IQ
    WHERE IQ.[IndexStorageId] > -1 
    GROUP BY IQ.[IndexStorageId]
)
SELECT gen.[StorageId], COALESCE(IND.[StorageId], -1) AS [AssignedIndexId], COALESCE(SUM(IC.[Total]), 0) AS [AssignedCount]
FROM gen
    LEFT JOIN IdxCounts IC ON gen.[StorageId] = IC.[IndexStorageId]
    LEFT JOIN Indexes IND ON gen.[StorageId] = IND.[StorageID]
GROUP BY gen.[StorageId], IND.[StorageID]
ORDER BY gen.[StorageId]
OPTION (MAXRECURSION 0)
";
            var counts = Qex.ReturnsCollection(IndexStorageCountParser).WithText(sql)
                .AddIntParameter("@MaxIndexes", maxIndexes)
                .Execute();
            return counts;
        }

        public int QueueIndexesWithWork(int procSessId)
        {
            // Add work comes from IndexerQueueItems rows with a storage id. Delete work comes from
            // IndexerDeleteQueueItems rows with a storage id or an IndexedFile. Replace swaps both
            // markers, so the session filter applies to both branches. UNION and DISTINCT leave
            // one row per storage id, operation and session.
            var sql = $@"
;WITH PendingIdx AS
(
	SELECT [IndexStorageID], @IndexAddOperation AS [IndexOperation], [ProcSessId]
    FROM [dbo].[IndexerQueueItems]
    WHERE [IndexStorageID] > -1
{QueueByProcSessPlaceholder}
	UNION
	SELECT [IndexStorageId] AS IdxCnt, @IndexDeleteOperation AS [IndexOperation], [ProcSessId]
    FROM [dbo].[IndexerDeleteQueueItems]
    WHERE ([IndexStorageID] > -1 OR [IndexedFile] IS NOT NULL)
{QueueByProcSessPlaceholder}
)
INSERT INTO [dbo].[IndexOperationQueue] ([IndexStorageId], [IndexOperation], [ProcSessId])
SELECT DISTINCT [IndexStorageId], [IndexOperation], [ProcSessId]
FROM PendingIdx
"        .Replace(QueueByProcSessPlaceholder,
                       procSessId > 0
                       ? QueueByProcSessWhereClause
                       : "");
            var ct = Qex.ReturnsNothing().WithText(sql)
                .AddStringParameter("@IndexAddOperation", IndexOperation.AddItem.ToString())
                .AddStringParameter("@IndexDeleteOperation", IndexOperation.DeleteItem.ToString())
                .AddIntParameter("@ProcSessId", procSessId)
                .Execute();
            return ct;
        }

        public void RemoveIndex(int indexStorageId)
        {
            var sql = @"    
DELETE FROM [dbo].[Indexes] 
WHERE [StorageID] = @indexStorageId
";
            Qex.ReturnsNothing().WithText(sql)
                .AddIntParameter("@indexStorageId", indexStorageId)
                .Execute();
        }

        /// <summary>
        /// The state is saved as its enum name, the form IndexItemParser reads back.
        /// </summary>
        public void UpdateIndexState(int indexStorageId, IndexStates newState)
        {
            var sql = @"    
UPDATE [dbo].[Indexes] 
SET [State]=@newState
WHERE [StorageID] = @indexStorageId
";
            Qex.ReturnsNothing().WithText(sql)
                .AddStringParameter("@newState", newState.ToString())
                .AddIntParameter("@indexStorageId", indexStorageId)
                .Execute();
        }

        static Index IndexItemParser(DbDataReader reader)
        {
            return new Index {
                StorageId = reader.GetInt32("StorageId"),
                Path = reader.GetString("Path"),
                State = reader.GetEnumFromString<IndexStates>("State"),
                IsIxvaroIndex = reader.GetBoolean("IsIxvaroIndex")
            };
        }

        /// <summary>
        /// Reads the aliased columns of GetIndexAssignedStorageCounts by name.
        /// </summary>
        static IndexStorageCount IndexStorageCountParser(DbDataReader reader)
        {
            return new IndexStorageCount(reader.GetInt32("StorageId"))
            {
                AssignedCount = reader.GetInt32("AssignedCount"),
                AssignedIndexId = reader.GetInt32("AssignedIndexId")
            };
        }
    }
}
