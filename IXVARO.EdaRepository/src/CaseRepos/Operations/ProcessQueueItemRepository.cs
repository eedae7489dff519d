using VELMELIA.GenUtils.Extensions;
using IXVARO.EdaData;
using IXVARO.EdaData.Queues;
using IXVARO.EdaRepository.CaseRepos.Operations;
using VELMELIA.GenUtils.Sql;
using System;
using System.Data.Common;
using System.Linq;
using System.Collections.Generic;
using System.Data;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    internal sealed class ProcessQueueItemRepository : IProcessQueueItemRepository
    {
        //The Sql Statements are tailored to the method they will be called from, instead 
        //of storing a single deleteQuery can have variables as where clause is different

        private const string QueueByProcSessPlaceholder = "--QueueByProcSessWhereClause--";
        /// <summary>
        /// The leading and trailing spaces let the clause be dropped straight into the SQL text
        /// without merging with the words next to it.
        /// </summary>
        private const string QueueByProcSessWhereClause = " AND [ProcSessId] = @ProcSessId ";

        readonly QueryExecutor Qex;

        internal ProcessQueueItemRepository(QueryExecutor qex)
        {
            this.Qex = qex;
        }


        public bool AnyAvailable(Processes process, int procSessId)
        {
            // OneAgent counts only items not yet assigned to anyone. An item already assigned to
            // a live agent is not reported as available, even though that agent can still take it.
            // OneMachine also counts items already assigned to this machine.
            var exclusiveW = process.ExclusiveType() switch
            {
                ExclusiveTo.OneAgent => " AND [ExclusiveTo] = '' ",
                ExclusiveTo.OneMachine => " AND [ExclusiveTo] IN ('', @MachineName) ",
                _ => string.Empty
            };

            var sql = $@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[ProcessQueueItems] a WITH(NOLOCK) 
    WHERE [Process] = @Process 
        AND [Locked] = 0{QueueByProcSessPlaceholder}{exclusiveW}
) THEN 1 ELSE 0 END AS IsEmpty;
"
.Replace(QueueByProcSessPlaceholder, procSessId > 0 ? QueueByProcSessWhereClause : "");

            var count = Qex
                .ReturnsScalar<int>()
                .WithText(sql)
                .AddIntParameter("@Process", (int)process)
                .If(procSessId > 0, c => c.AddIntParameter("@ProcSessId", procSessId))
                .If(exclusiveW.Length > 0, c => c.AddStringParameter("@MachineName", Environment.MachineName))
                .Execute();

            // The query yields 1 or 0, so this reports existence, not a count.
            return count > 0;
        }

        public bool AnyInQueue()
        {
            var sql = @"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[ProcessQueueItems] a WITH(NOLOCK) 
) THEN 1 ELSE 0 END AS IsEmpty;
";

            return Qex
                .ReturnsScalar<int>()
                .WithText(sql)
                .Execute() > 0;
        }


        public bool AnyInQueue(Processes process)
        {
            var sql = @"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[ProcessQueueItems] WITH(NOLOCK)
    WHERE [Process] = @processValue
) THEN 1 ELSE 0 END AS IsEmpty;
";

            return Qex
                .ReturnsScalar<int>()
                .WithText(sql)
                .AddIntParameter("@processValue",(int)process)
                .Execute() > 0;
        }

        /// <summary>
        /// Clears out the queue of ocr items
        /// </summary>
        public void ClearOcrQueue()
        {
            var ocrProcesses = $"{(int)Processes.OCR}, {(int)Processes.Image}";
            var sql = $"DELETE FROM [dbo].[ProcessQueueItems] WHERE [Process] IN ({ocrProcesses})";

            Qex
                .ReturnsNothing()
                .WithText(sql)
                .Execute();
        }


        /// <summary>
        /// Clears out the queue
        /// </summary>
        public void ClearQueue()
        {
            const string deleteAllQuery = "DELETE FROM [dbo].[ProcessQueueItems]";

            Qex
                .ReturnsNothing()
                .WithText(deleteAllQuery)
                .Execute();
        }

        /// <summary>
        /// Deletes an item from ProcessQueueItems
        /// </summary>
        public void Dequeue(int id)
        {
            const string query = "DELETE FROM [dbo].[ProcessQueueItems] WHERE [Id]=@Id";

            Qex
                .ReturnsNothing()
                .WithText(query)
                .AddIntParameter("@Id", id)
                .Execute();
        }


        public void DequeueAll(IEnumerable<ProcessQueueItem> items)
        {
            // This early return also matters for the SQL, because an IN () list with no ids is
            // invalid SQL.
            if (items.IsNullOrEmpty()) return;

            // Ids are ints, so they are joined directly into the statement. Three items give
            // "4,9,12".
            var idsString = string.Join(",", items.Select(x => x.Id));

            var query = $"DELETE FROM [dbo].[ProcessQueueItems] WHERE [Id] IN ({idsString})";

            Qex
                .ReturnsNothing()
                .WithText(query)
                .Execute();
        }


        /// <summary>
        /// Deletes all unlocked items from ProcessQueueItemstem for a specific process and cfgId
        /// </summary>
        public void DequeueAll(Processes process, int cfgId)
        {
            // Locked items stay in the table, so work that is in progress is not removed from
            // under an agent.
            const string query = "DELETE FROM [dbo].[ProcessQueueItems] WHERE [Process] = @process AND [Locked] = 0 AND [CfgId] = @cfgId";
            Qex
                .ReturnsNothing()
                .WithText(query)
                .AddIntParameter("@process", (int)process)
                .AddIntParameter("@cfgId", cfgId)
                .Execute();
        }


        /// <summary>
        /// Each id in the list becomes one row, so a repeated id is queued twice. The return value
        /// is the number of rows inserted.
        /// </summary>
        public int Enqueue(IEnumerable<int> inventoryIds, Processes process, int containerId, int procSessId)
        {
            var sql = @"
INSERT INTO [dbo].[ProcessQueueItems] ([InventoryId], [CfgId], [Process], [ProcSessId]) 
SELECT [Value], @ContainerId, @Process, @ProcSessId
FROM @InventoryIds;
SELECT @@ROWCOUNT
";
            return Qex
                .ReturnsScalar<int>()
                .WithText(sql)
                .AddIntListParameter("@InventoryIds", inventoryIds)
                .AddIntParameter("@ContainerId", containerId)
                .AddIntParameter("@Process", (int)process)
                .AddIntParameter("@ProcSessId", procSessId) //Also compare the ProcSessId, to make sure they are from the same ProcSess
                .Execute();
        }

        public int EnqueueSingle(int inventoryId, Processes process, int containerId, int procSessId)
        {
            // Returns the new queue row Id, not the inventory id.
            const string query = "INSERT INTO [dbo].[ProcessQueueItems] ([InventoryId], [CfgId], [Process], [ProcSessId]) OUTPUT INSERTED.[Id] VALUES (@id, @containerId, @process, @ProcSessId)";

            return Qex
                .ReturnsScalar<int>()
                .WithText(query)
                .AddIntParameter("@id", inventoryId)
                .AddIntParameter("@containerId", containerId)
                .AddIntParameter("@process", (int)process)
                .AddIntParameter("@ProcSessId", procSessId) //Also compare the ProcSessId, to make sure they are from the same ProcSess
                .Execute();
        }


        /// <summary>
        /// SELECTs a batch of [batchSize].  Then updates those records with a ProcessState of "in progress" and then updates
        /// return batch with an updated ProcessQueueItem that has a ProcessState of "in progress".
        /// </summary>
        /// <param name="batchSize">Item count of the desired batch</param>
        /// <param name="agentUid">Uid of the agent requesting the batch</param>
        /// <param name="process">Process type being used to filter the batch</param>
        /// <param name="procSessId">Used to identify which ProcSess this Agent instance belongs to and limit the search to only the desired column, rather than scan the whole table</param>
        /// <param name="cfgId">Optional value, passed in order to đo less work when possible</param>
        /// <returns></returns>
        public ICollection<ProcessQueueItem> GetBatch(int batchSize, string agentUid, Processes process, int procSessId, int? cfgId = null)
        {
            // Callers of this overload cannot tell whether a new container was claimed for them.
            return GetBatch(batchSize, agentUid, process, procSessId, out _, cfgId);
        }

        public ICollection<ProcessQueueItem> GetBatch(int batchSize, string agentUid, Processes process, int procSessId, out bool newContainerClaimed, int? cfgId = null)
        {
            newContainerClaimed = false;

            // The [ExclusiveTo] value this caller matches on is the agent Uid for OneAgent, the
            // machine name for OneMachine, and otherwise empty. An empty value turns off both the
            // exclusive filter and the container-claim fallback.
            var exclusiveTo = process.ExclusiveType() switch
            {
                ExclusiveTo.OneAgent => agentUid,
                ExclusiveTo.OneMachine => Environment.MachineName,
                _ => string.Empty
            };


            var queueByProcSessWhereClause = procSessId > 0 ? QueueByProcSessWhereClause : string.Empty;
            var cfgIdWhereClause = cfgId != null ? " AND [CfgId] = @cfgId " : string.Empty;
            var exclusiveToClause = exclusiveTo.Length > 0 ? " AND [ExclusiveTo] = @ExclusiveTo " : string.Empty;

            // The batch is the oldest unlocked rows by Id, at most batchSize of them. Updating
            // through the CTE selects and locks them in one statement, so two agents cannot both
            // receive the same row. Each handout adds 1 to Attempts, so an item handed out 3 times
            // reads 3. batchSize is placed into TOP as text, not as a parameter.
            var sql = $@"
;WITH CTE (Id, InventoryId, ProcessState, Locked, AgentUid, Attempts, CfgId, ProcSessId)
AS 
( 
    SELECT TOP {batchSize} [Id], [InventoryId], [ProcessState], [Locked], [AgentUid], [Attempts], [CfgId], [ProcSessId]
    FROM [dbo].[ProcessQueueItems] 
    WHERE [Process] = @process 
        AND [Locked] = 0
        {QueueByProcSessPlaceholder}
        {cfgIdWhereClause}
        {exclusiveToClause}
    ORDER BY [Id]
) 
UPDATE CTE
SET [ProcessState] = 1, [Locked] = 1, [AgentUid] = @agentUid, [Attempts] = [Attempts] + 1
OUTPUT INSERTED.[Id], INSERTED.[InventoryId], INSERTED.[Attempts], INSERTED.[CfgId], INSERTED.[ProcSessId], INSERTED.[ProcessState]
";

            // The placeholder becomes the ProcSessId filter only for procSessId > 0. With 0 or a
            // negative value, items from every ProcSess qualify.
            sql = sql.Replace(QueueByProcSessPlaceholder, queueByProcSessWhereClause);

            var executor = Qex
                .ReturnsCollection<ProcessQueueItem>(ParsePartialProcessQueueItem) // OUTPUT query only returns a portion of the columns
                .AddIntParameter("@process", (int)process)
                .AddStringParameter("@agentUid", agentUid)
                .If(procSessId > 0, c => c.AddIntParameter("@ProcSessId", procSessId)) // This also helps reduce locks when the column is part of indexes
                .If(cfgId != null, c => c.AddIntParameter("@cfgId", cfgId ?? 0)) // Saves time by combining the Property value with this
                .If(exclusiveTo.Length > 0, c => c.AddStringParameter("@ExclusiveTo", exclusiveTo))
                .WithEstimatedNumberReturnedRows(batchSize);

            var batch = executor
                .WithText(sql)
                .Execute();

            // With an exclusive process, an empty batch may only mean that no unlocked item is yet
            // assigned to this agent or machine. So the next unassigned container is claimed
            // first, and the same batch query is then run again in the same command.
            if (batch.Count == 0 && exclusiveTo.Length > 0) 
            {
                if (cfgId != null)
                {
                    // The retry drops the CfgId filter, because the container claimed by the
                    // fallback is whichever one holds the lowest unlocked, unassigned Id. The
                    // caller's cfgId need not match it, so items from a different container can
                    // come back.
                    sql = sql.Replace(cfgIdWhereClause, string.Empty);
                }
                // Find a whole container and assign it to me
                var newContainerQuery = 
@"    
-- Assign all items from next unassigned container to myself
;WITH CTE ([Id], [ExclusiveTo])
AS
(
    SELECT [Id], [ExclusiveTo]
    FROM [dbo].[ProcessQueueItems]
    WHERE CfgId = (SELECT TOP 1 [CfgId]
                   FROM [dbo].[ProcessQueueItems]
                   WHERE [Process] = @Process 
                       AND [Locked] = 0 
                       --QueueByProcSessWhereClause--
                       AND [ExclusiveTo] = ''
                   ORDER BY [Id])
        AND [Process] = @Process
        AND [ExclusiveTo] = ''
        --QueueByProcSessWhereClause--
)
UPDATE CTE
SET [ExclusiveTo] = @ExclusiveTo
".Replace(QueueByProcSessPlaceholder, queueByProcSessWhereClause);

                // The claim UPDATE runs first and the batch UPDATE second, in one command text.
                // The batch therefore sees the new [ExclusiveTo] value. Only the OUTPUT of the
                // second statement fills the batch, and it reuses the parameters already added to
                // the executor.
                batch = executor
                    .WithText(newContainerQuery + sql)
                    .Execute();

                // This is true only when the fallback ran and returned items. A first query that
                // finds assigned items leaves it false.
                newContainerClaimed = batch.Count > 0;
            }

            return batch;
        }

        /// <summary>
        /// Returns the count of every record in the [ProcessQueueItems] table
        /// </summary>
        public int GetCountOfQueuedItems()
        {
            var textQueryForQueueCount = "SELECT COUNT(0) FROM [dbo].[ProcessQueueItems] WITH(NOLOCK)";

            return Qex
                .ReturnsScalar<int>()
                .WithText(textQueryForQueueCount)
                .Execute();
        }


        /// <summary>
        /// Returns the count of every record in the [ProcessQueueItems] table for the specific process
        /// </summary>
        public int GetCountOfQueuedItems(Processes process)
        {
            var textQueryForQueueCount = "SELECT COUNT(0) FROM [dbo].[ProcessQueueItems] WITH(NOLOCK) WHERE [Process] = @processValue";

            return Qex
                .ReturnsScalar<int>()
                .WithText(textQueryForQueueCount)
                .AddIntParameter("@processValue",(int)process)
                .Execute();
        }


        /// <summary>
        /// Returns the first export Id from the first item in process queue
        /// </summary>
        /// <param name="process">Process type</param>
        public int GetFirstPendingExternalPopulationExportId(Processes process, bool validateActivity)
        {
            // When this is off, exports in any state qualify, as long as they are not cancelled.
            string filterActivity = validateActivity
                ? "AND e.[State] IN ('Exported', 'PopulatingExternalCase', 'Error')"
                : string.Empty;

            var queueQuery = $@"
SELECT TOP 1 q.[CfgId] as [ExportId]
FROM [dbo].[ProcessQueueItems] q WITH (NOLOCK)
    JOIN [Exports] e ON q.[CfgId] = e.[Id]
WHERE e.[Cancelled]=0 
    AND q.[Process]={(int)process}
    {filterActivity} 
";

            return Qex
                .ReturnsScalar<int>()
                .WithText(queueQuery)
                .Execute();
        }



        /// <summary>
        /// Reads the first item from queue and send it for processing
        /// </summary>
        /// <param name="process">Process type</param>
        /// <param name="agentUid">Uid of the agent requesting the batch</param>
        public ProcessQueueItem GetFirstPendingQueueItem(string agentUid, Processes process, int procSessId)
        {
            // A batch of one goes through the same locking and exclusive-container rules as
            // GetBatch.
            return GetBatch(1, agentUid, process, procSessId).FirstOrDefault();
        }


        /// <summary>
        /// Returns a count of ALL items that are "locked" in the queue, regardless of Process
        /// </summary>
        public int GetInProgressCount()
        {
            var countQuery = "SELECT COUNT(0) FROM [dbo].[ProcessQueueItems] WHERE [Locked] = 1";

            return Qex
                .ReturnsScalar<int>()
                .WithText(countQuery)
                .Execute();
        }

        public ProcessQueueItem GetQueueItem(int processQueueItemId)
        {
            const string query = @"
SELECT  [Id], [InventoryId], [Attempts], [CfgId], [ProcSessId], [AgentUid], [Locked], [Process], [ErrorMessage], [ProcessState]
FROM [dbo].[ProcessQueueItems] 
WHERE [Id] = @id
";

            return Qex
                .ReturnsScalar<ProcessQueueItem>(ParseProcessQueueItem)
                .WithText(query)
                .AddIntParameter("@id", processQueueItemId)
                .Execute();
        }


        /// <summary>
        /// Reads the first item not locked from queue and set it as success and locked
        /// </summary>
        /// <param name="process">Process type</param>
        /// <returns>next unlocked item</returns>
        public ProcessQueueItem GetUnlockedQueueItem(Processes process)
        {
            // This only reads the row. It neither locks it nor marks it, so several callers can
            // receive the same item.
            var query = @"
SELECT TOP 1 [Id], [InventoryId], [Attempts], [CfgId], [ProcSessId], [AgentUid], [Locked], [Process], [ErrorMessage], [ProcessState]
FROM [dbo].[ProcessQueueItems] 
WHERE [Process] = @process
AND [Locked] = 0
ORDER BY [Id]";

            return Qex
                .ReturnsScalar<ProcessQueueItem>(ParseProcessQueueItem)
                .WithText(query)
                .AddIntParameter("@process", (int)process)
                .Execute();
        }

        public bool IsFileExtractionQueued(int inventoryItemId)
        {
            var sql = $@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[ProcessQueueItems] WITH(NOLOCK)
    WHERE [Process] IN ({(int)Processes.Local}, {(int)Processes.FilePath})
        AND [InventoryId] = @inventoryId
) THEN 1 ELSE 0 END AS IsEmpty;
";

            return Qex
                .ReturnsScalar<int>()
                .WithText(sql)
                .AddIntParameter("@inventoryId", inventoryItemId)
                .Execute() > 0;
        }


        public bool IsOCRQueued(int inventoryItemId)
        {
            var sql = $@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[ProcessQueueItems] WITH(NOLOCK)
    WHERE [Process] IN ({(int)Processes.OCR}, {(int)Processes.Image})
        AND [InventoryId] = @inventoryId
) THEN 1 ELSE 0 END AS IsEmpty;
";
            return Qex
                .ReturnsScalar<int>()
                .WithText(sql)
                .AddIntParameter("@inventoryId", inventoryItemId)
                .Execute() > 0;
        }


        /// <summary>
        /// This releases the item and clears its owner so it can be handed out again. Attempts is
        /// left as it is, so the retry count keeps growing.
        /// </summary>
        public void LogFailedAttempt(int id, string message)
        {
            const string query = "UPDATE [dbo].[ProcessQueueItems] SET [ErrorMessage] = @message, [Locked] = 0, [AgentUid] = '' WHERE [Id] = @id";

            Qex
                .ReturnsNothing()
                .WithText(query)
                .AddIntParameter("@id", id)
                .AddStringParameter("@message", message ?? string.Empty)
                .Execute();
        }


        /// <summary>
        /// called within WB
        /// </summary>
        public void QueueEmailsForRehashing()
        {
            // Rows queued here carry only InventoryId and Process. The other columns take whatever
            // the table supplies for them.
            var sql = $@"
INSERT INTO [dbo].[ProcessQueueItems]
(
    [InventoryId], [Process]
)
SELECT [InventoryId], {(int)Processes.Rehash}
FROM [dbo].[Emails] e
JOIN [dbo].[InventoryItems] ii
  ON e.[InventoryId] = ii.[Id]
WHERE ii.[Hash] <> ''
";

            Qex
                .ReturnsNothing()
                .WithText(sql)
                .Execute();
        }


        /// <summary>
        /// Queues the family items of the export that are not exported yet for external case population.
        /// </summary>
        /// <param name="exportId">Integer representing the export</param>
        /// <param name="process">Process enum</param>
        /// <param name="procSessId">Process Session Id</param>
        public int QueueForExternalCasePopulation(int exportId, Processes process, int procSessId)
        {
            // DISTINCT on FamilyPid queues each family parent once per call, however many of its
            // items are still unexported. procSessId is placed into the text as a number, not as a
            // parameter.
            var sql = $@"
INSERT INTO [dbo].[ProcessQueueItems] ([InventoryId], [Process], [CfgId], [ProcSessId])
SELECT DISTINCT ii.[FamilyPid] as [InventoryId], {(int)process} AS [Process], ex.[ExportId] as [CfgId], {procSessId} as [ProcSessId]
FROM ExportItems ex
INNER JOIN [InventoryItems] ii ON ex.[InventoryItemId]=ii.[Id]
WHERE ex.[IsExported]=0 
    AND ex.[ExportId] = @exportId;
SELECT @@ROWCOUNT
";

            return Qex
                .ReturnsScalar<int>()
                .WithText(sql)
                .AddIntParameter("@exportId", exportId)
                .Execute();
        }



        /// <summary>
        /// Set back the number of attempts to 0 so that it becomes eligible for the process again.
        /// 
        /// </summary>
        /// <param name="id">Id of the item in the QueueItems</param>
        /// <param name="toValue">The value to reset it back to</param>
        /// <returns></returns>
        public void ResetAttempts(int id, int toValue = 0)
        {
            const string query = "UPDATE [dbo].[ProcessQueueItems] SET [Attempts] = @toValue WHERE [Id] = @id";

            Qex
               .ReturnsNothing()
               .WithText(query)
               .AddIntParameter("@id", id)
               .AddIntParameter("@toValue", toValue)
               .Execute();
        }

        /// <summary>
        /// Unclocks a previously locked queue item
        /// </summary>
        /// <param name="id">Id of item in queue</param>
        public void Unlock(int id)
        {
            // Only the lock is cleared here. [AgentUid] keeps the previous owner.
            const string query = "UPDATE [dbo].[ProcessQueueItems] SET [Locked] = 0 WHERE [Id] = @id";

            Qex
                .ReturnsNothing()
                .WithText(query)
                .AddIntParameter("@id", id)
                .Execute();
        }



        public int ValidateQueue(Processes process, IEnumerable<string> runningAgents)
        {
            var sql = @"
SELECT DISTINCT [AgentUid] 
FROM [dbo].[ProcessQueueItems] 
WHERE [Process] = @Process AND [Locked] = 1
";

            var queuedAgents = Qex
                .ReturnsCollection<string>()
                .WithText(sql)
                .AddIntParameter("@Process", (int)process)
                .Execute();

            // If no items are locked for the process, no UPDATE is issued and 0 is returned.
            if (queuedAgents.Count == 0) return 0;

            // Dead agents are owners of locked rows who are missing from runningAgents. The
            // comparison is case-sensitive string equality.
            var deadAgents = queuedAgents.Except(runningAgents).ToList();

            // An empty dead list is written as '' so the IN list stays valid SQL. That form then
            // matches only rows whose [AgentUid] is empty.
            var agentsToUnlockString = deadAgents.Count == 0
                ? "''"
                : string.Join(",", deadAgents.Select((_, index) => $"@Agent{index}"));

            // Only rows that are still locked for this process are released. The returned row
            // count is the number of items unlocked.
            var sql2 = $@"
UPDATE [dbo].[ProcessQueueItems] 
SET [Locked]=0, [AgentUid]='' 
WHERE [Process]=@Process 
    AND [Locked]=1
    AND [AgentUid] IN ({agentsToUnlockString}); 
SELECT @@ROWCOUNT
";

            var executor = Qex
                .ReturnsScalar<int>()
                .WithText(sql2)
                .AddIntParameter("@Process", (int)process);

            // Each dead agent is sent as its own parameter, @Agent0, @Agent1 and so on, matching
            // the names built above.
            for (var index = 0; index < deadAgents.Count; index++)
            {
                executor = executor.AddStringParameter($"@Agent{index}", deadAgents[index]);
            }

            return executor.Execute();
        }

        /// <summary>
        /// This reads only the columns named in GetBatch's OUTPUT clause. AgentUid, Locked, Process
        /// and ErrorMessage keep their defaults on items built here.
        /// </summary>
        private ProcessQueueItem ParsePartialProcessQueueItem(DbDataReader reader)
        {
            return new ProcessQueueItem
            {
                Id = reader.GetInt32("Id"),
                InventoryId = reader.GetInt32("InventoryId"),
                Attempts = reader.GetInt32("Attempts"),
                CfgId = reader.GetInt32("CfgId"),
                ProcSessId = reader.GetInt32("ProcSessId"),
                ProcessState = reader.GetByte("ProcessState"),
            };
        }

        private ProcessQueueItem ParseProcessQueueItem(DbDataReader reader)
        {
            return new ProcessQueueItem
            {
                Id = reader.GetInt32("Id"),
                InventoryId = reader.GetInt32("InventoryId"),
                Attempts = reader.GetInt32("Attempts"),
                CfgId = reader.GetInt32("CfgId"),
                ProcSessId = reader.GetInt32("ProcSessId"),
                AgentUid = reader.GetString("AgentUid"),
                Locked = reader.GetBoolean("Locked"),
                Process = (Processes)reader.GetInt32("Process"),
                ErrorMessage = reader.GetString("ErrorMessage"),
                ProcessState = reader.GetByte("ProcessState"),
            };
        }

    }
}
