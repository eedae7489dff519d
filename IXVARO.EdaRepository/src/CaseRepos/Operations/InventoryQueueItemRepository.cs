/*
 * Keeps a SQL Server work queue of sources in the InventoryQueueItems table, which agents fill,
 * claim, release and clear through a shared QueryExecutor. EnqueueSources inserts rows and marks
 * the matching sources queued. GetNextQueueItem atomically locks one unlocked row for an agent,
 * and LogFailedAttempt or RemoveFromQueue later releases or deletes it. ValidateQueue unlocks rows
 * held by agents that are no longer running. Several queries are filtered to rows whose LocalTo is
 * this machine's name or empty, and optionally to one processing session.
 */
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData;
using IXVARO.EdaData.Queues;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    internal sealed class InventoryQueueItemRepository : IInventoryQueueItemRepository
    {
        /// <summary>
        /// Marker text inside the SQL templates, replaced either by the session clause below or by
        /// an empty string.
        /// </summary>
        private const string QueueByProcSessPlaceholder = "--QueueByProcSessWhereClause--";
        private const string QueueByProcSessWhereClause = @"
      AND [ProcSessId] = @ProcSessId 
";

        private readonly QueryExecutor Qex;

        internal InventoryQueueItemRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        /// <summary>
        /// Returns true when at least one unlocked row is assigned to this machine or to no
        /// machine, limited to the given session when procSessId is positive. NOLOCK reads without
        /// shared locks, so a later GetNextQueueItem can still find nothing.
        /// </summary>
        public bool AnyAvailable(int procSessId)
        {
            string sql = @"
SELECT CASE WHEN EXISTS(
    SELECT 1 
    FROM [dbo].[InventoryQueueItems] WITH(NOLOCK)
    WHERE [Locked] = 0
      AND [LocalTo] IN (@Workstation, N'')
--QueueByProcSessWhereClause--
) THEN 1 ELSE 0 END AS IsEmpty;
";

            sql = sql.Replace(QueueByProcSessPlaceholder, procSessId <= 0 ? "" : QueueByProcSessWhereClause);
            var isEmpty = Qex.ReturnsScalar<int>()
                            .WithText(sql)
                            .AddStringParameter("@Workstation", Environment.MachineName)
                            .If(procSessId > 0, c => c.AddIntParameter("@ProcSessId", procSessId))         
                            .Execute();
            // The query yields 1 when a matching row exists, despite the IsEmpty alias, so a
            // positive value means available.
            return isEmpty > 0;
        }

        /// <summary>
        /// Checks for any row at all, locked or not, and ignores LocalTo and session.
        /// </summary>
        public bool AnyItemsInQueue()
        {
            string sql = @"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[InventoryQueueItems] WITH(NOLOCK)
) THEN 1 ELSE 0 END AS IsEmpty;
";
            var isEmpty = Qex.ReturnsScalar<int>()
                            .WithText(sql)
                            .Execute();

            return isEmpty > 0;
        }

        /// <summary>
        /// Inside one transaction, inserts a queue row with CfgId 0 for each listed id found in
        /// Sources, then sets those sources to NotAnalyzed, Unprocessed and Queued. Ids with no
        /// Sources row are dropped by the join.
        /// </summary>
        public int EnqueueSources(IEnumerable<int> sourceIds, int procSessId, InventoryProcessState processState)
        {
            string sql = @"
DECLARE @UpdatedSources TABLE ( SourceId int );
BEGIN TRANSACTION
INSERT INTO [dbo].[InventoryQueueItems] ([SourceId],[CfgId],[ProcessState],[ProcSessId]) 
    OUTPUT INSERTED.[SourceId] INTO @UpdatedSources
    SELECT S.[Id], 0, @ProcessState, @ProcessingSessionId
    FROM [dbo].[Sources] S
    JOIN @idList ids ON ids.[Value] = S.[ID];
--Update Session State Placeholder--
UPDATE S
    SET [AnalysisState] = @newAnalysisState
       ,[SourceState] = @newSourceState
       ,[InventoryState] = @newInventoryState
    FROM [dbo].[Sources] S
    JOIN @UpdatedSources UPD ON UPD.[SourceId] = S.[Id];
COMMIT TRANSACTION
";

            // The session row is updated only for a positive session id, and @SessionState is
            // bound only in that case.
            string updateSessionStatePlaceholder = procSessId <= 0 ? "" : @"
UPDATE [dbo].[ProcessingSessions]
SET [SessionState] = @SessionState,
    [LastUpdated] = GETUTCDATE()
WHERE [id] = @ProcessingSessionId
";
            sql = sql.Replace("--Update Session State Placeholder--", updateSessionStatePlaceholder);
            return Qex.ReturnsNothing()
                .WithText(sql)
                .AddStringParameter("@Workstation", string.Empty)
                .AddIntListParameter("@IdList", sourceIds)
                .AddIntParameter("@ProcessState", (int)processState)
                .AddIntParameter("@ProcessingSessionId", procSessId)
                .AddStringParameter("@newAnalysisState", AnalysisState.NotAnalyzed.ToString())
                .AddStringParameter("@newSourceState", SourceState.Unprocessed.ToString())
                .AddStringParameter("@newInventoryState", InventoryState.Queued.ToString())
                .If(procSessId > 0, c => c.AddStringParameter("@SessionState", ProcessingSessionState.INVENTORY_QUEUED.ToString()))
                .Execute();
        }

        /// <summary>
        /// Counts every row, whatever its lock or LocalTo.
        /// </summary>
        public int GetCountOfQueuedItems()
        {
            return Qex.ReturnsScalar<int>()
                .WithText("SELECT COUNT(*) FROM [dbo].[InventoryQueueItems]")
                .Execute();
        }


        /// <summary>
        /// Claims the lowest SourceId among eligible unlocked rows and returns its full row, or
        /// null when none is free.
        /// </summary>
        public InventoryQueueItem GetNextQueueItem(string agentUid, int procSessId)
        {
            int nextSourceId = 0;
            int prevProcessState = 0;
            // UPDLOCK with READPAST lets concurrent agents skip rows another transaction holds, so
            // two agents never claim the same row. The update sets ProcessState to 1 and
            // increments Attempts, and DELETED.ProcessState returns the value it had before.
            string sql = @"
;WITH NEXTITEM AS
(
	SELECT TOP 1 [SourceId], [ProcessState], [Locked], [AgentUid], [Attempts], [ProcSessId]
	FROM [dbo].[InventoryQueueItems] WITH (UPDLOCK, READPAST) 
	WHERE [Locked] = 0
      AND [LocalTo] IN (@Workstation, N'')
--QueueByProcSessWhereClause--
    ORDER BY [SourceId] ASC
)
UPDATE NEXTITEM
SET [ProcessState]=1,
    [Locked]=1, 
    [AgentUid]=@AgentUid, 
    [Attempts]=[Attempts] +1
OUTPUT INSERTED.[SourceId], DELETED.[ProcessState], INSERTED.[ProcSessId]
";
            sql = sql.Replace(QueueByProcSessPlaceholder, procSessId <= 0 ? "" : QueueByProcSessWhereClause);
            Qex.ReturnsScalar<int>(reader =>
                {
                    nextSourceId = reader.GetInt32("SourceId");
                    prevProcessState = reader.GetInt32("ProcessState");
                    // Overwrites the parameter with the claimed row's session, which matters when
                    // procSessId was 0 and any session's row could be taken.
                    procSessId = reader.GetInt32("ProcSessId");
                    return nextSourceId;
                })
                .WithText(sql)
                .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                .AddStringParameter("@AgentUid", agentUid)
                .AddStringParameter("@Workstation", Environment.MachineName)
                .If(procSessId > 0, c => c.AddIntParameter("@ProcSessId", procSessId))
                .Execute();

            // When no row was claimed the reader callback never runs, so nextSourceId keeps its
            // initial 0.
            if (nextSourceId == 0)
            {
                return null;
            }
            // A second read loads the remaining columns of the claimed row.
            sql = @"
SELECT [SourceId], [AgentUid], [CfgId], [Attempts], [ProcessState], [LocalTo], [Locked], [ErrorMessage]
FROM [dbo].[InventoryQueueItems]
WHERE [SourceId] = @sourceId
";
            var queueItem = Qex.ReturnsScalar<InventoryQueueItem>(ParseInventoryQueueItem)
                .WithText(sql)
                .AddIntParameter("@sourceId", nextSourceId)
                .Execute();

            // These two values are not selected by the second query, so they are copied from the
            // claim step.
            queueItem.PreviousProcessState = prevProcessState;
            queueItem.ProcSessId = procSessId;
            return queueItem;
        }

        /// <summary>
        /// Stores the error and clears Locked and AgentUid so the row can be claimed again.
        /// Attempts keeps the count raised when the row was claimed.
        /// </summary>
        public void LogFailedAttempt(int sourceId, string message)
        {
            string sql = @"
UPDATE [dbo].[InventoryQueueItems] 
SET [ErrorMessage] = @errorMessage, [Locked] = 0, [AgentUid] = ''
WHERE [SourceId] = @sourceId
";
            Qex.ReturnsNothing()
                .WithText(sql)
                .AddStringParameter("@errorMessage", message)
                .AddIntParameter("@sourceId", sourceId)
                .Execute();
        }

        /// <summary>
        /// Deletes the row, normally after the source has been processed.
        /// </summary>
        public void RemoveFromQueue(int sourceId)
        {
            Qex.ReturnsNothing()
                .WithText("DELETE FROM [dbo].[InventoryQueueItems] WHERE [SourceId] = @sourceId")
                .AddIntParameter("@sourceId", sourceId)
                .Execute();
        }

        /// <summary>
        /// Overwrites Attempts with the given value.
        /// </summary>
        public void ResetAttempts(int sourceId, int toValue)
        {
            Qex.ReturnsNothing()
                .WithText("UPDATE [dbo].[InventoryQueueItems] SET [Attempts] = @attempts WHERE [SourceId] = @sourceId")
                .AddIntParameter("@attempts", toValue)
                .AddIntParameter("@sourceId", sourceId)
                .Execute();
        }

        /// <summary>
        /// Returns the number of rows unlocked because their agent is not among runningAgents.
        /// </summary>
        public int ValidateQueue(IEnumerable<string> runningAgents)
        {
            //---- first select all the agents that are locked on items in the queue
            string sql = @"
SELECT DISTINCT [AgentUid] 
FROM [dbo].[InventoryQueueItems]
WHERE [Locked] = 1";
            IList<string> result = Qex.ReturnsCollection<string>()
                .WithText(sql)
                .Execute();

            // With no locked rows there is nothing to release and no second query runs.
            if( result.Count == 0)
            {
                return 0;   // nothing was updated
            }

            //---- compare to the running agents to see if any agent locked on a queue item is not running
            List<string> testAgents = result.Except(runningAgents).ToList();
            // Builds one parameter name per stale agent. For locked agents {A, B} and running {A},
            // testAgents is {B} and the list is "@agent0". An empty list becomes '' because SQL
            // Server rejects an empty IN ().
            string agentsString = testAgents.Count == 0
                ? "''"
                : string.Join(",", testAgents.Select((agent, index) => "@agent" + index));

            //---- the agents that are not running, reset the queue items to release those items
            //---- Note that questionably, the source records are left in queued status
            sql = $@"
UPDATE [dbo].[InventoryQueueItems] 
SET [Locked] = 0, [AgentUid] = '' 
WHERE [Locked] = 1
    AND [AgentUid] IN ({agentsString}); 
SELECT @@ROWCOUNT";

            // The batch's final SELECT returns @@ROWCOUNT from the update, which becomes the
            // scalar result.
            var updateCount = Qex.ReturnsScalar<int>()
                .WithText(sql)
                .If(testAgents.Count > 0, c =>
                {
                    for (int i = 0; i < testAgents.Count; i++)
                    {
                        c.AddStringParameter("@agent" + i, testAgents[i]);
                    }
                })
                .Execute();

            return updateCount;
        }

        /// <summary>
        /// Maps a reader row by column name; the columns must match the SELECT in GetNextQueueItem.
        /// </summary>
        private static InventoryQueueItem ParseInventoryQueueItem(DbDataReader reader)
        {
            return new InventoryQueueItem
            {
                SourceId = reader.GetInt32("SourceId"),
                AgentUid = reader.GetString("AgentUid"),
                CfgId = reader.GetInt32("CfgId"),
                Attempts = reader.GetInt32("Attempts"),
                ProcessState = reader.GetInt32("ProcessState"),
                LocalTo = reader.GetString("LocalTo"),
                Locked = reader.GetBoolean("Locked"),
                ErrorMessage = reader.GetString("ErrorMessage")
            };
        }
    }
}
