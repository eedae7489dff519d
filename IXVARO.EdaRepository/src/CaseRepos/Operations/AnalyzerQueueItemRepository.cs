/*
 * Manages a SQL work queue of inventory items that analysis agents check out, process and dequeue,
 * with each item tagged by an analysis action derived from the caller's ProcessType. An agent
 * claims the oldest eligible row with ReadNext, which locks the row, records the agent and counts
 * the attempt. Error and reset methods release or reset rows afterwards, and Dequeue removes
 * finished ones. An item whose CfgId names another row still in the queue stays ineligible until
 * that row is gone. ValidateQueue releases locks held by agents that are no longer running. An
 * optional processing session id, when greater than zero, narrows reads to a single session by
 * swapping a SQL placeholder.
 */
using VELMELIA.GenUtils.Sql;

using IXVARO.EdaData;
using IXVARO.EdaData.Queues;

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;


namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    internal sealed class AnalyzerQueueItemRepository : IAnalyzerQueueItemRepository
    {
        private readonly QueryExecutor Qex;


        internal AnalyzerQueueItemRepository(QueryExecutor qex)
        {
            Qex = qex;
        }


        public void AddItemToQueue(AnalyzerQueueItem queueItem)
        {
            // The insert and the optional session update run in one transaction, so a queued item
            // and its session's Processing state commit together.
            var sql = @"
BEGIN TRANSACTION
INSERT INTO [AnalyzerQueueItems] ([InventoryId], [SourceId], [Size], [ProcessState], [AnalysisAction], [CfgId], [AdditionalData], [ProcSessId]) 
    VALUES (@inventoryId, @sourceId, @size, @processState, @analysisAction, @containerId, @additionalData, @ProcessingSessionId);--Update Session State Placeholder--
COMMIT TRANSACTION
";
            // Only update session state if provided a valid session id
            sql = sql.Replace("--Update Session State Placeholder--", queueItem.ProcSessId > 0 ? @"
UPDATE [dbo].[ProcessingSessions]
SET [SessionState] = @SessionState,
    [LastUpdated] = GETUTCDATE()
WHERE [id] = @ProcessingSessionId
" : "");
            // @ProcessingSessionId is always bound because the insert stores it. @SessionState is
            // bound only when the update text was spliced in.
            Qex.ReturnsNothing()
               .WithText(sql)
               .AddIntParameter("@inventoryId", queueItem.InventoryId)
               .AddIntParameter("@sourceId", queueItem.SourceId)
               .AddLongParameter("@size", queueItem.Size)
               .AddByteParameter("@processState", (byte)queueItem.ProcessState)
               .AddIntParameter("@analysisAction", (int)queueItem.AnalysisAction)
               .AddIntParameter("@containerId", queueItem.CfgId)
               .AddStringParameter("@additionalData", queueItem.AdditionalData)
               .AddIntParameter("@ProcessingSessionId", queueItem.ProcSessId)
               .If(queueItem.ProcSessId > 0, c => c.AddStringParameter("@SessionState", ProcessingSessionState.Processing.ToString()))
               .Execute();
        }


        public bool AnyAvailable(ProcessType processType, int procSessId)
        {
            var analysisActionFromProcessType = GetAnalysisActionFromProcessType(processType);

            // Uses the same eligibility filter as ReadNext, but with NOLOCK and no locking claim,
            // so a true result does not guarantee that a later ReadNext will obtain an item.
            var sql = GetProcSessIdSql(@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[AnalyzerQueueItems] a WITH(NOLOCK) 
    WHERE a.[Locked]= 0
      AND a.[AnalysisAction] = @AnalysisAction
      AND NOT EXISTS (SELECT 1 FROM [dbo].[AnalyzerQueueItems] b WHERE b.[InventoryId] = a.[CfgId] AND b.[InventoryId] <> a.[InventoryId])
      --QueueByProcSessWhereClause--

) THEN 1 ELSE 0 END AS IsEmpty;
", procSessId);

            // The query yields 1 when a matching unlocked item exists and 0 otherwise, whatever
            // the column alias says.
            var itemCount = Qex.ReturnsScalar<int>()
               .WithText(sql)
               .AddIntParameter("@AnalysisAction", (int)analysisActionFromProcessType)
               .If(procSessId > 0, c => c.AddIntParameter("@ProcSessId", procSessId))
               .Execute();

            return itemCount > 0;
        }


        public bool AnyItemsInQueue(ProcessType processType)
        {
            var analysisActionFromProcessType = GetAnalysisActionFromProcessType(processType);

            // Counts locked rows too, so this reports work still in progress as well as waiting
            // work.
            var itemCount = Qex.ReturnsScalar<int>()
               .WithText(@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[AnalyzerQueueItems] WITH(NOLOCK)
    WHERE [AnalysisAction] = @AnalysisAction
) THEN 1 ELSE 0 END AS IsEmpty;
")
               .AddIntParameter("@AnalysisAction", (int)analysisActionFromProcessType)
               .Execute();

            return itemCount > 0;
        }


        public void Dequeue(int queueItemId)
        {
            Qex.ReturnsNothing()
               .WithText("DELETE FROM AnalyzerQueueItems WHERE Id = @QueueItemId")
               .AddIntParameter("@QueueItemId", queueItemId)
               .Execute();
        }


        public int GetCountOfQueuedItems(ProcessType processType)
        {
            var analysisActionType = GetAnalysisActionFromProcessType(processType);

            return Qex.ReturnsScalar<int>()
               .WithText("SELECT COUNT(*) FROM [dbo].[AnalyzerQueueItems] WHERE AnalysisAction = @analysisAction")
               .AddIntParameter("@analysisAction", (int)analysisActionType)
               .Execute();
        }


        public bool IsAgentStillOwner(int inventoryId, string agentUid)
        {
            // True only while the row is still locked and the stored AgentUid matches this agent,
            // so a row released by ValidateQueue or by an error update reads as lost ownership.
            var itemCount = Qex.ReturnsScalar<int>()
               .WithText(@"
SELECT CASE
WHEN EXISTS (SELECT 1
            FROM [dbo].[AnalyzerQueueItems] WITH(NOLOCK)
            WHERE [Locked] = 1
                AND [InventoryId] = @inventoryId
            	AND [AgentUid] = @agentUid)
    THEN 1
    ELSE 0
END
")
               .AddIntParameter("@inventoryId", inventoryId)
               .AddStringParameter("@agentUid", agentUid)
               .Execute();

            return itemCount > 0;
        }


        public int QueueSource(int sourceId, int procSessId)
        {
            // Queues every inventory item of the source that is not already queued, with CfgId 0,
            // so these rows wait on no config row. The second statement returns the source's total
            // queued count, including rows that were queued earlier. For example, 3 already queued
            // plus 5 new returns 8.
            return Qex.ReturnsScalar<int>()
               .WithText(@"
INSERT INTO [dbo].[AnalyzerQueueItems] ([InventoryId],[SourceId],[CfgId],[Size],[ProcSessId]) 
SELECT [Id], @SourceId, 0, [Size], @procSessId
FROM [dbo].[InventoryItems] ii
WHERE [SourceId] = @sourceId
    AND NOT EXISTS (SELECT 1 FROM AnalyzerQueueItems q WITH (NOLOCK) WHERE q.[InventoryId] = ii.[Id])
;SELECT COUNT(1) FROM [dbo].[AnalyzerQueueItems] WHERE [SourceId]=@sourceId
")
               .WithTimeout(EdaCaseRepository.LongCommandTimeout)
               .AddIntParameter("@sourceId", sourceId)
               .AddIntParameter("@procSessId", procSessId)
               .Execute();
        }


        //	Does not gather from the queue if the config id is also in the queue.
        //	This is to prevent checking out an item to analyze before the config file is processed.
        //	The order of the queue matters in order for things to process in the correct order.
        public AnalyzerQueueItem ReadNext(string agentUid, ProcessType processType, int procSessId)
        {
            // The CTE selects the lowest Id eligible row. UPDLOCK holds the row while READPAST
            // skips rows other sessions have locked, so concurrent agents take different items.
            // The update then locks the row, stamps the agent and increments Attempts, and OUTPUT
            // returns the updated row. For example, a row with CfgId 7 is skipped while a row with
            // InventoryId 7 is still queued.
            var analysisActionType = GetAnalysisActionFromProcessType(processType);

            var item = Qex.ReturnsScalar(ParseAnalyzerQueueItem)
               .WithText(@"
;WITH NEXTITEM (Id, InventoryId, ProcessState, AnalysisAction, Locked, AgentUid, Attempts, CfgId, AdditionalData, SourceId, ProcSessId, ErrorMessage, Size) AS
(
	SELECT TOP 1 a.[Id], a.[InventoryId], a.[ProcessState], a.[AnalysisAction], a.[Locked], a.[AgentUid], a.[Attempts], a.[CfgId], a.[AdditionalData], a.[SourceId], a.[ProcSessId], a.[ErrorMessage], a.[Size]
	FROM [dbo].[AnalyzerQueueItems] a WITH (UPDLOCK,READPAST) 
    WHERE a.[Locked]= 0
      AND a.[AnalysisAction] = @AnalysisAction
      AND NOT EXISTS (SELECT 1 FROM [dbo].[AnalyzerQueueItems] b WHERE b.[InventoryId] = a.[CfgId] AND b.[InventoryId] <> a.[InventoryId])
      --QueueByProcSessWhereClause--

	ORDER BY a.[Id]
)
UPDATE NEXTITEM SET [Locked]=1, [AgentUid]=@AgentUid, [Attempts]=[Attempts]+1
OUTPUT Inserted.InventoryId, Inserted.ProcessState, Inserted.Attempts, Inserted.AnalysisAction, Inserted.CfgId, Inserted.AdditionalData, Inserted.Id, Inserted.SourceId, Inserted.[ProcSessId], Inserted.AgentUid, Inserted.ErrorMessage, Inserted.Locked, Inserted.Size
".Replace(QueueByProcSessPlaceholder, procSessId > 0 ? QueueByProcSessWhereClause : ""))
               .WithTimeout(EdaCaseRepository.LongCommandTimeout)
               .AddStringParameter("@AgentUid", agentUid)
               .AddIntParameter("@AnalysisAction", (int)analysisActionType)
               .If(procSessId > 0, c => c.AddIntParameter("@ProcSessId", procSessId))
               .Execute();

            // An empty result from the query is treated as no item available.
            return item == null || item.Id == 0 ? null : item;
        }


        public void ResetAttempts(int queueItemId, int newAttemptValue, AnalysisProcessState newProcessState)
        {
            Qex.ReturnsNothing()
               .WithText(@"
UPDATE [dbo].[AnalyzerQueueItems]
SET Attempts = @attempts, ProcessState = @processState
WHERE Id = @queueItemId
")
               .AddIntParameter("@queueItemId", queueItemId)
               .AddIntParameter("@attempts", newAttemptValue)
               .AddByteParameter("@processState", (byte)newProcessState)
               .Execute();
        }


        /// <summary>
        /// Matches on InventoryId, not queue Id, so every queue row for that inventory item gets
        /// the new action and is fully released, with Attempts reset to 0 and the error cleared.
        /// </summary>
        public void UpdateDocumentFor32BitAnalysis(int inventoryId, AnalysisActionType actionType)
        {
            Qex.ReturnsNothing()
               .WithText(@"
UPDATE [AnalyzerQueueItems] 
SET [AnalysisAction] = @actionType,
[Locked] = 0,
[AgentUid] = '',
[Attempts] = 0,
[ErrorMessage] = '' 
WHERE [InventoryId] = @id
")
               .AddIntParameter("@actionType", (int)actionType)
               .AddIntParameter("@id", inventoryId)
               .Execute();
        }


        public void UpdateErrorMessageOnQueueItem(int queueItemId, string message)
        {
            // Releases the lock and records the error but leaves Attempts untouched, so the
            // attempt count carries over into the next ReadNext.
            Qex.ReturnsNothing()
               .WithText(@"
UPDATE [dbo].[AnalyzerQueueItems]
SET Locked = 0, AgentUid = '', ErrorMessage = @errorMessage
WHERE Id = @queueItemId
")
               .AddIntParameter("@queueItemId", queueItemId)
               .AddStringParameter("@errorMessage", message)
               .Execute();
        }


        public int ValidateQueue(ICollection<string> runningAgents, ProcessType processType)
        {
            var analysisActionType = GetAnalysisActionFromProcessType(processType);

            // Gets the agents that hold locked documents
            var agentsReadingDocs = Qex.ReturnsCollection<string>()
                                       .WithText(@"
SELECT DISTINCT [AgentUid]
FROM [dbo].[AnalyzerQueueItems]
WHERE [Locked] = 1 AND [AnalysisAction] = @analysisAction
")
                                       .AddIntParameter("@analysisAction", (int)analysisActionType)
                                       .Execute();

            if (agentsReadingDocs.Count == 0)
                return 0;

            // Except compares with the default string comparer and drops duplicates. For example,
            // lock holders A, B and C with running agents A and C leave only B to release.
            var agentsNotRunning = agentsReadingDocs.Except(runningAgents).ToList();
            if (agentsNotRunning.Count == 0)
                return 0;

            // The update filters only on AgentUid, so it releases the listed agents' locked rows
            // for any analysis action. @@ROWCOUNT returns the number of rows that were released.
            var updatedRecords = Qex.ReturnsScalar<int>()
                                    .WithText(@"
UPDATE [dbo].[AnalyzerQueueItems] 
SET [Locked]=0, [AgentUid]='' 
WHERE [AgentUid] IN (SELECT [Value] FROM @agentList); 
SELECT @@ROWCOUNT")
                                    .AddStringListParameter("@agentList", agentsNotRunning, 4000)
                                    .Execute();
            return updatedRecords;
        }


        private static AnalysisActionType GetAnalysisActionFromProcessType(ProcessType processType)
        {
            // Only Container maps to UnpackContainer, and every other process type, including any
            // added later, falls through to AnalyzeDocument.
            switch (processType)
            {
                case ProcessType.Container:
                    return AnalysisActionType.UnpackContainer;

                default:
                    return AnalysisActionType.AnalyzeDocument;
            }
        }


        private static AnalyzerQueueItem ParseAnalyzerQueueItem(DbDataReader reader)
        {
            // ProcessState is read as a byte, matching how it is written. Size passes 0L as the
            // default argument to the reader extension.
            return new AnalyzerQueueItem
            {
                InventoryId = reader.GetInt32("InventoryId"),
                ProcessState = (AnalysisProcessState)reader.GetByte("ProcessState"),
                Attempts = reader.GetInt32("Attempts"),
                AnalysisAction = (AnalysisActionType)reader.GetInt32("AnalysisAction"),
                CfgId = reader.GetInt32("CfgId"),
                AdditionalData = reader.GetString("AdditionalData"),
                Id = reader.GetInt32("Id"),
                SourceId = reader.GetInt32("SourceId"),
                ProcSessId = reader.GetInt32("ProcSessId"),
                AgentUid = reader.GetString("AgentUid"),
                ErrorMessage = reader.GetString("ErrorMessage"),
                Locked = reader.GetBoolean("Locked"),
                Size = reader.GetInt64("Size", 0L),
            };
        }


        private string GetProcSessIdSql(string baseSql, int procSessId)
        {
            // When procSessId is 0 or less, the placeholder becomes empty and no session filter
            // applies. The placeholder is a SQL line comment, so text left unreplaced is harmless.
            return baseSql.Replace(QueueByProcSessPlaceholder, procSessId > 0 ? QueueByProcSessWhereClause : "");
        }

        private const string QueueByProcSessPlaceholder = "--QueueByProcSessWhereClause--";
        private const string QueueByProcSessWhereClause = "      AND [ProcSessId] = @ProcSessId ";
        private const string QueueCommandWhereClause = @"
    WHERE a.[Locked]= 0
      AND a.[AnalysisAction] = @AnalysisAction
      AND NOT EXISTS (SELECT 1 FROM [dbo].[AnalyzerQueueItems] b WHERE b.[InventoryId] = a.[CfgId] AND b.[InventoryId] <> a.[InventoryId])
      --QueueByProcSessWhereClause--
";
    }
}
