/*
 * Manages IndexOperationQueue rows, the work list of per-storage index operations.
 * QueueIndexOperation moves Ready indexes into a pending state and adds one queue row per storage
 * id. ReadNext claims a row by locking it to an agent uid, and Dequeue deletes it. AnyAvailable
 * and AnyInQueue report whether unlocked rows, or any rows, remain. ValidateQueue releases locks
 * held by agents that are no longer running, so those rows can be claimed again.
 */
namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    using VELMELIA.GenUtils.Sql;
    using IXVARO.EdaData;
    using IXVARO.EdaData.Queues;
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;

    internal sealed class IndexOperationQueueRepository : IIndexOperationQueueRepository
    {
        /// <summary>
        /// Queries holding this marker have it replaced by the clause below when procSessId is
        /// above zero, and by an empty string otherwise. So 0 or a negative id matches rows of
        /// every session.
        /// </summary>
        const string QueueByProcSessPlaceholder = "--QueueByProcSessWhereClause--";
        const string QueueByProcSessWhereClause 
            = "\r\n      AND [ProcSessId] = @ProcSessId \r\n";
        readonly QueryExecutor Qex;

        internal IndexOperationQueueRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        /// <summary>
        /// Returns true when at least one unlocked row exists for the operation, limited to the
        /// session when procSessId &gt; 0. The CASE yields 1 for a match.
        /// </summary>
        public bool AnyAvailable(IndexOperation operation, int procSessId)
        {
            var sql 
                = $@"
SELECT CASE WHEN EXISTS(
    SELECT 1 
    FROM [dbo].[IndexOperationQueue] WITH(NOLOCK)
    WHERE [IndexOperation] = @IdxOperation
      AND [Locked]=0
{QueueByProcSessPlaceholder}
) THEN 1 ELSE 0 END AS IsEmpty;
"                 .Replace(QueueByProcSessPlaceholder, 
                       procSessId > 0 
                       ? QueueByProcSessWhereClause 
                       : "");
            // @ProcSessId is bound in both cases; when the filter is left out, the query never
            // refers to it.
            var empty = Qex.ReturnsScalar<int>().WithText(sql)
                .AddStringParameter("@IdxOperation", operation.ToString())
                .AddIntParameter("@ProcSessId", procSessId)
                .Execute();
            return empty > 0;
        }

        /// <summary>
        /// Returns true when the queue holds any row at all, whatever its operation, lock or
        /// session.
        /// </summary>
        public bool AnyInQueue()
        {
            var sql = @"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[IndexOperationQueue] WITH(NOLOCK)
) THEN 1 ELSE 0 END AS IsEmpty;
";
            var empty = Qex.ReturnsScalar<int>().WithText(sql)
                .Execute();
            return empty > 0;
        }

        /// <summary>
        /// Same check as AnyAvailable, but locked rows count too, so it stays true while a claimed
        /// item is still being worked on.
        /// </summary>
        public bool AnyInQueue(IndexOperation operation, int procSessId)
        {
            var sql 
                = $@"
SELECT CASE WHEN EXISTS(
    SELECT 1 
    FROM [dbo].[IndexOperationQueue] WITH(NOLOCK)
    WHERE [IndexOperation] = @IdxOperation
{QueueByProcSessPlaceholder}
) THEN 1 ELSE 0 END AS IsEmpty;
"                 .Replace(QueueByProcSessPlaceholder, 
                       procSessId > 0 
                       ? QueueByProcSessWhereClause 
                       : "");
            var empty = Qex.ReturnsScalar<int>().WithText(sql)
                .AddStringParameter("@IdxOperation", operation.ToString())
                .AddIntParameter("@ProcSessId", procSessId)
                .Execute();
            return empty > 0;
        }

        public void Dequeue(int queueItemId)
        {
            var sql = @"
DELETE FROM [dbo].[IndexOperationQueue] 
WHERE Id = @QueueItemId
";
            Qex.ReturnsNothing().WithText(sql)
                .AddIntParameter("@QueueItemId", queueItemId)
                .Execute();
        }

        public int QueueIndexOperation(
                IndexOperation operation, 
                IEnumerable<int> storageIds, 
                int procSessId)
        {
            // Example: storageIds {3,5}, index 3 Ready, index 5 already Adding, operation AddItem.
            // Only index 3 becomes Adding, yet two queue rows are inserted, and @@ROWCOUNT read
            // after the INSERT returns 2.
            var sql = @"
UPDATE IND
SET [State] = @NewState
FROM [dbo].[Indexes] IND
    JOIN @StorageIds STID ON IND.[StorageId] = STID.[Value]
WHERE IND.[State] = @ReadyState;

INSERT INTO [dbo].[IndexOperationQueue] ([IndexOperation], [IndexStorageId], [ProcSessId])
SELECT @IdxOperation, STID.[Value], @ProcSessId
FROM @StorageIds STID;

SELECT @@ROWCOUNT
";
            var ct = Qex.ReturnsScalar<int>().WithText(sql)
                .AddIntListParameter("@StorageIds", storageIds)
                .AddStringParameter("@IdxOperation", operation.ToString())
                .AddIntParameter("@ProcSessId", procSessId)
                .AddStringParameter("@NewState", 
                    PendingIndexStateFromOperation(operation).ToString())
                .AddStringParameter("@ReadyState", IndexStates.Ready.ToString())
                .Execute();
            return ct;
        }

        public IndexOperationQueueItem ReadNext(
                string agentUid,
                IndexOperation operation, 
                int procSessId)
        {
            //-- N.B. TOP and ORDER BY are likely ignored by the 
            //--   OUTPUT but for consistency they are included 
            var sql 
                = $@"    
;WITH CTE AS 
( 
	SELECT TOP 1 [Id], [IndexOperation], [IndexStorageId], [AgentUid], [Attempts], [ProcSessId], [Locked]
	FROM [dbo].[IndexOperationQueue] 
	WHERE [IndexOperation]=@IdxOperation
      AND [Locked]=0
{QueueByProcSessPlaceholder}
	ORDER BY [Id]
) 
UPDATE CTE
SET [Locked]=1, [AgentUid]=@AgentUid, [Attempts]=[Attempts]+1
OUTPUT INSERTED.[Id], INSERTED.[IndexOperation], INSERTED.[IndexStorageId], INSERTED.[AgentUid], INSERTED.[Attempts], INSERTED.[ProcSessId]
"                .Replace(QueueByProcSessPlaceholder,
                      procSessId > 0
                      ? QueueByProcSessWhereClause
                      : "");
            // The claim is a single UPDATE over the CTE: it picks the lowest unlocked Id, locks
            // it, records the agent and increments Attempts. OUTPUT returns values after the
            // update, so Attempts 0 comes back as 1. When no row is unlocked, nothing is output
            // and FirstOrDefault yields null.
            return Qex.ReturnsCollection(ParseIndexOperationQueueItem).WithText(sql)
                .AddStringParameter("@IdxOperation", operation.ToString())
                .AddStringParameter("@AgentUid", agentUid)
                .AddIntParameter("@ProcSessId", procSessId)
                .Execute()
                .FirstOrDefault();
        }

        public int ValidateQueue(
                IndexOperation operation, 
                IEnumerable<string> runningAgents)
        {
            var sql = @"
SELECT DISTINCT [AgentUid] 
FROM [dbo].[IndexOperationQueue] 
WHERE [IndexOperation] = @IdxOperation
  AND [Locked]=1
";
            // Lists the distinct agent uids holding locks for this operation. If there are none,
            // the method returns 0 without running the UPDATE.
            var agentList = Qex.ReturnsCollection<string>().WithText(sql)
                .AddStringParameter("@IdxOperation", operation.ToString())
                .Execute();
            if (!agentList.Any())
            {
                return 0;
            }
            // Except also removes duplicates. Example: locked {A, B} and running {A} leave {B}.
            var invalidAgents = agentList.Except(runningAgents);
            // Agent uids go straight into the SQL text, so each single quote is doubled and a null
            // uid becomes empty; {B} gives 'B'. If every locking agent is running, the list is
            // just '', which matches only rows whose AgentUid is empty.
            var inList = "'" + string.Join("','", invalidAgents.Select(agent => (agent ?? "").Replace("'", "''"))) + "'";
            sql = string.Format(@"
UPDATE [dbo].[IndexOperationQueue] 
SET [Locked]=0, [AgentUid]='' 
WHERE [IndexOperation] = @IdxOperation
  AND [Locked]=1
  AND [AgentUid] IN ({0}); 
SELECT @@ROWCOUNT
", inList);
            // Returns the number of rows unlocked, with their AgentUid cleared.
            var count = Qex.ReturnsScalar<int>().WithText(sql)
                .AddStringParameter("@IdxOperation", operation.ToString())
                .Execute();
            return count;
        }

        /// <summary>
        /// Maps one OUTPUT row of ReadNext; the operation is stored as enum name text and parsed
        /// back.
        /// </summary>
        static IndexOperationQueueItem ParseIndexOperationQueueItem(
                DbDataReader reader)
        {
            return new IndexOperationQueueItem {
                        Id = reader.GetInt32("Id"),
                        Operation = reader.GetEnumFromString<IndexOperation>("IndexOperation"),
                        IndexStorageId = reader.GetInt32("IndexStorageId"),
                        Attempts = reader.GetInt32("Attempts"),
                        AgentUid = reader.GetString("AgentUid"),
                        ProcSessId = reader.GetInt32("ProcSessId")
                    };
        }

        /// <summary>
        /// Gives the Indexes state set while an operation is queued. Only AddItem, DeleteIndex and
        /// OptimizeIndex are mapped; any other value throws.
        /// </summary>
        IndexStates PendingIndexStateFromOperation(IndexOperation operation)
        {
            switch (operation)
            {
                case IndexOperation.AddItem:
                    return IndexStates.Adding;
                case IndexOperation.DeleteIndex:
                    return IndexStates.Deleting;
                case IndexOperation.OptimizeIndex:
                    return IndexStates.Optimizing;
            }
            var ex = new Exception("Unable to determine pending state from index operation ["
                                        + operation.ToString() + "]");
            throw ex;
        }
    }
}
