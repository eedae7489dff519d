using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;

using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Extensions;
using System.Runtime.CompilerServices;

using IXVARO.EdaData;
using IXVARO.EdaData.Queues;


namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    internal sealed class DocumentDeleteQueueItemRepository : IDocumentDeleteQueueItemRepository
    {
        // WhereClauseStatement
        private const string QueueByProcSessPlaceholder = "--QueueByProcSessWhereClause--";
        /// <summary>
        /// The six leading spaces line this clause up with the AND lines of the queries it is
        /// spliced into; the value is either inserted whole or replaced by an empty string.
        /// </summary>
        private const string QueueByProcSessWhereClause = 
                                    "      AND [ProcSessId] = @ProcSessId "; // IMPORTANT - begin line with 6 spaces 

        private readonly QueryExecutor Qex;

        internal DocumentDeleteQueueItemRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        #region IDocumentDeleteQueueItemRepository

        public bool AnyAvailable(int procSessId)
        {
            string query = 
                $@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[DocumentDeleteQueueItems] a WITH(NOLOCK) 
    WHERE [Locked]=0
      AND [AgentUid] = '' {QueueByProcSessPlaceholder}
) THEN 1 ELSE 0 END AS IsEmpty;
".Replace(
    QueueByProcSessPlaceholder, 
    procSessId > 0 ? QueueByProcSessWhereClause : ""
);

            // A procSessId of zero or less means every session, and the parameter is then left out
            // because the clause that uses it is absent.
            return Qex.ReturnsScalar<int>().WithText(query)
                .If(procSessId > 0, c => c.AddIntParameter("@ProcSessId", procSessId))
              .Execute() > 0;
        }

        public bool AnyInQueue()
        {

            return Qex.ReturnsScalar<int>().WithText(
            $@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[DocumentDeleteQueueItems] a WITH(NOLOCK) 
) THEN 1 ELSE 0 END AS IsEmpty;
"
            ).Execute() > 0;

        }

        public void Dequeue(int id)
        {
             Qex.ReturnsNothing().WithText("DELETE FROM [dbo].[DocumentDeleteQueueItems] WHERE [Id]=@Id")
                 .AddIntParameter("@Id", id)
              .Execute();
        }

        public void DequeueAll(IEnumerable<DocumentDeleteQueueItem> items)
        {
            IEnumerable<int> ids = items.Select(i => i.Id);

             Qex.ReturnsNothing().WithText("DELETE FROM [dbo].[DocumentDeleteQueueItems] WHERE [Id] IN (SELECT [Value] FROM @idList)")
                 .AddIntListParameter("@idList", ids)
              .Execute();
        }

        public int EnqueueCustodians(IEnumerable<int> custodianIds, string userName, int procSessId)
        {
            const string query =
            @"
DECLARE @totalRows INT = 0;
BEGIN TRANSACTION;
INSERT INTO [dbo].[DocumentDeleteQueueItems] ([CustodianId], [UserName], [ProcSessId]) 
    SELECT [Value], @userName, @procSessId FROM @CustodianIds;
UPDATE [dbo].[Sources] SET [SourceState] = @state WHERE [InventoryCstdnId] IN (SELECT [Value] FROM @CustodianIds);
UPDATE [dbo].[Custodians] SET [DeletePending]=1 WHERE [Id] IN (SELECT [Value] FROM @CustodianIds);
SET @totalRows = @totalRows + @@ROWCOUNT;
COMMIT TRANSACTION;
SELECT @totalRows;
";
           // This check runs before execution, so a null or empty list never opens a transaction.
           if (custodianIds.IsNullOrEmpty()) return 0;

             return Qex.ReturnsScalar<int>().WithText(query)
                 .AddIntListParameter("@CustodianIds", custodianIds)
                 .AddStringParameter("@userName", userName)
                 .AddStringParameter("@state", SourceState.PendingDelete.ToString())
                 .AddIntParameter("@procSessId", procSessId)
              .Execute();
        }

        public int EnqueueDocuments(IEnumerable<int> inventoryIds, string userName, int procSessId)
        {
            if (inventoryIds.IsNullOrEmpty()) return 0;

            int queued = 0;
            int queuedRowsCount = 0;

            // Ids are sent in slices of at most 5000 per statement. The source sequence is
            // enumerated again for each slice through Skip, so it should be a materialized
            // collection. Example: 12000 ids run three inserts of 5000, 5000 and 2000.
            ICollection<int> ids = inventoryIds.Take(5000).ToList();
            while (ids.Count > 0)
            {
                queuedRowsCount += Qex.ReturnsScalar<int>().WithText(
                @"
INSERT INTO [dbo].[DocumentDeleteQueueItems] ([InventoryId], [UserName], [ProcSessId]) 
    SELECT [Value], @userName, @procSessId FROM @InventoryIds;
SELECT @@ROWCOUNT;
")
                     .AddIntListParameter("@InventoryIds", ids)
                     .AddStringParameter("@userName", userName)
                     .AddStringParameter("@state", SourceState.PendingDelete.ToString())
                     .AddIntParameter("@procSessId", procSessId)
                  .Execute();

                queued += ids.Count;
                ids = inventoryIds.Skip(queued).Take(5000).ToList();
            }

            return queuedRowsCount;
        }

        public int EnqueueIxvaroDocuments(IEnumerable<IxvaroDocumentIdentifier> ixvaroDocIds, string userName, int procSessId)
        {
            if (ixvaroDocIds.IsNullOrEmpty()) return 0;

            int queued = 0;
            int queuedRowsCount = 0;

            // Each identifier is sent as one "IxvaroId,EdaId" row, so the two ids stay paired
            // whatever order the server reads the rows in; a missing EdaId is sent as -1.
            ICollection<IxvaroDocumentIdentifier> ids = ixvaroDocIds.Take(5000).ToList();
            while (ids.Count > 0)
            {
                const string query =
                @"
INSERT INTO [dbo].[DocumentDeleteQueueItems] ([InventoryId], [IxvaroId], [UserName], [ProcSessId])
SELECT 
    CASE WHEN LL.[EdaId] = -1 THEN NULL ELSE LL.[EdaId] END, 
    LL.[IxvaroId], @UserName, @ProcSessId
FROM (SELECT CAST(LEFT([Value], CHARINDEX(',', [Value]) - 1) AS INT) AS [IxvaroId], 
             CAST(SUBSTRING([Value], CHARINDEX(',', [Value]) + 1, 11) AS INT) AS [EdaId] from @IxvaroEdaIds) LL;
SELECT @@ROWCOUNT
";
                queuedRowsCount += Qex.ReturnsScalar<int>().WithText( query )
                     .AddStringListParameter("@IxvaroEdaIds", ids.Select(x => string.Format(CultureInfo.InvariantCulture, "{0},{1}", x.IxvaroId, x.EdaId.GetValueOrDefault(-1))).ToList())
                     .AddStringParameter("@UserName", userName)
                     .AddIntParameter("@ProcSessId", procSessId)
                  .Execute();

                queued += ids.Count;
                ids = ixvaroDocIds.Skip(queued).Take(5000).ToList();
            }

            return queuedRowsCount;
        }

        public int EnqueueSources(IEnumerable<int> sourceIds, string userName, int procSessId)
        {
            if (sourceIds.IsNullOrEmpty()) return 0;

            const string query =
            @"
DECLARE @totalRows INT = 0;
BEGIN TRANSACTION;
INSERT INTO [dbo].[DocumentDeleteQueueItems] ([SourceId], [UserName], [ProcSessId]) 
    SELECT [Value], @userName, @procSessId FROM @SourceIds;
UPDATE [dbo].[Sources] SET [SourceState] = @state WHERE [Id] IN (SELECT [Value] FROM @SourceIds);
SET @totalRows = @totalRows + @@ROWCOUNT;
COMMIT TRANSACTION;
SELECT @totalRows;
";

            return Qex.ReturnsScalar<int>().WithText(query)
                .AddIntListParameter("@SourceIds", sourceIds)
                .AddStringParameter("@userName", userName)
                .AddStringParameter("@state", SourceState.PendingDelete.ToString())
                .AddIntParameter("@procSessId", procSessId)
              .Execute();
        }

        public ICollection<DocumentDeleteQueueItem> GetBatch(int batchSize, string agentUid, int procSessId)
        {
            string query = $@"    
;WITH CTE ([Id], [InventoryId], [IxvaroId], [SourceId], [CustodianId], [UserName], [Locked], [AgentUid], [Attempts], [ProcSessId])
AS 
( 
	SELECT TOP {batchSize} [Id], [InventoryId], [IxvaroId], [SourceId], [CustodianId], [UserName], [Locked], [AgentUid], [Attempts], [ProcSessId]
	FROM [dbo].[DocumentDeleteQueueItems] 
	WHERE [Locked]=0 {QueueByProcSessPlaceholder}
    ORDER BY [InventoryId] DESC
) 
UPDATE CTE
SET [Locked]=1, [AgentUid]=@agentUid, [Attempts]=[Attempts] + 1
OUTPUT INSERTED.[Id], INSERTED.[InventoryId], INSERTED.[IxvaroId], INSERTED.[SourceId], INSERTED.[CustodianId], INSERTED.[UserName], INSERTED.[Locked], INSERTED.[AgentUid], INSERTED.[Attempts], INSERTED.[ProcSessId]
".Replace(
    QueueByProcSessPlaceholder, 
    procSessId > 0 ? QueueByProcSessWhereClause : ""
);

             return Qex.ReturnsCollection<DocumentDeleteQueueItem>(ParseDocumentDeleteQueueItem).WithText(query)
                 .AddStringParameter("@agentUid", agentUid)
                 .WithEstimatedNumberReturnedRows(batchSize)
                 .If(procSessId > 0, c => c.AddIntParameter("@ProcSessId", procSessId))
              .Execute();
        }

        public int GetCountOfQueuedItems()
        {
            return Qex.ReturnsScalar<int>().WithText("SELECT COUNT(0) FROM [dbo].[DocumentDeleteQueueItems] WITH(NOLOCK)").Execute();
        }

        public DocumentDeleteQueueItem GetUnlockedQueueItem()
        {
            return Qex.ReturnsScalar<DocumentDeleteQueueItem>(ParseDocumentDeleteQueueItem).WithText(
            $@"
SELECT TOP 1 [Id], [InventoryId], [IxvaroId], [SourceId], [CustodianId], [UserName], [Locked], [AgentUid], [Attempts], [ProcSessId]
FROM [dbo].[DocumentDeleteQueueItems] 
WHERE [Locked] = 0
ORDER BY [InventoryId] DESC
"
             ).Execute();
        }

        public void LogFailedAttempt(int id, string message)
        {
            const string query =
            @"UPDATE [dbo].[DocumentDeleteQueueItems] SET [ErrorMessage] = @message, [Locked] = 0, [AgentUid] = '' WHERE [Id] = @id";

            Qex.ReturnsNothing().WithText(query)
                .AddIntParameter("@id", id)
                .AddStringParameter("@message", message ?? "")
                .Execute();
        }

        public void ResetAttempts(int id, int toValue = 0)
        {
             Qex.ReturnsNothing().WithText("UPDATE [dbo].[DocumentDeleteQueueItems] SET [Attempts] = @toValue WHERE [Id] = @id")
                 .AddIntParameter("@id", id).AddIntParameter("@toValue", toValue)
              .Execute();
        }

        public void Unlock(int id)
        {
            // Only the lock flag is cleared; the AgentUid stays set, unlike LogFailedAttempt and
            // ValidateQueue.
            Qex.ReturnsNothing().WithText("UPDATE [dbo].[DocumentDeleteQueueItems] SET [Locked] = 0 WHERE [Id] = @id")
                .AddIntParameter("@id", id)
              .Execute();
        }

        public int ValidateQueue(IEnumerable<string> runningAgents)
        {
            const string query =
            @"
SELECT DISTINCT [AgentUid] 
FROM [dbo].[DocumentDeleteQueueItems] 
WHERE [Locked] = 1";

            IList<string> lockedUids = Qex.ReturnsCollection<string>().WithText(query).Execute();

            if (lockedUids.Count == 0) return 0;

            // Only uids that hold a lock and are absent from runningAgents are released; the
            // comparison is ordinal and case-sensitive, so a running agent reported in different
            // case counts as dead.
            ICollection<string> dead = lockedUids.Except(runningAgents).ToList();
            if (dead.Count == 0) return 0;
            
            // Each dead uid is written into the SQL text, not bound, so embedded single quotes are
            // doubled to keep the literal closed; a null uid becomes an empty string. Example: two
            // uids a and b'c give 'a','b''c'.
            string deadUids = "'" + string.Join("','", dead.Select(uid => (uid ?? "").Replace("'", "''"))) + "'";

            const string formatQuery4 =
            @"
UPDATE [dbo].[DocumentDeleteQueueItems] 
SET [Locked]=0, [AgentUid]='' 
WHERE [Locked]=1
    AND [AgentUid] IN ({0}); 
SELECT @@ROWCOUNT";
            string query4 = string.Format(CultureInfo.InvariantCulture, formatQuery4, deadUids);

            return Qex.ReturnsScalar<int>().WithText(query4).Execute();
        }
        #endregion IDocumentDeleteQueueItemRepository


        #region private methods

        private DocumentDeleteQueueItem ParseDocumentDeleteQueueItem(DbDataReader reader)
        {
            return new DocumentDeleteQueueItem
            {
                Id = reader.GetInt32("Id"),
                InventoryId = reader.GetInt32("InventoryId", 0),
                IxvaroId = reader.GetInt32("IxvaroId", 0),
                SourceId = reader.GetInt32("SourceId", 0),
                CustodianId = reader.GetInt32("CustodianId", 0),
                UserName = reader.GetString("UserName"),
                Locked = reader.GetBoolean("Locked"),
                AgentUid = reader.GetString("AgentUid"),
                Attempts = reader.GetInt32("Attempts"),
                ProcSessId = reader.GetInt32("ProcSessId")
            };
        }


        #endregion private methods
    }
}
