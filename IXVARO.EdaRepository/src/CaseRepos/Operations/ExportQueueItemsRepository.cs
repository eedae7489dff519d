/*
 * Manages the ExportQueueItems work queue that export agents draw from. QueueForExport fills it
 * from an export's unexported items, tagging each with a process type and its container as CfgId.
 * GetBatch claims and locks rows for one agent, and UnlockHalfOfBatch hands part of a claim back.
 * Dequeue, DequeueAll and IncrementAttempts finish or retry rows. ValidateQueue frees rows held by
 * agents no longer running. Search rows stay with one agent per container, while Content rows go
 * to any agent.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData;
using IXVARO.EdaData.Queues;

namespace IXVARO.EdaRepository.CaseRepos.Operations;

internal sealed class ExportQueueItemsRepository : IExportQueueItemsRepository
{
    private readonly QueryExecutor Qex;

    internal ExportQueueItemsRepository(QueryExecutor qex)
    {
        this.Qex = qex;
    }

    /// <summary>
    /// A non-positive export id returns false without a query; otherwise only unlocked rows not yet
    /// assigned to any agent are counted.
    /// </summary>
    public bool AnyAvailable(int exportId, ProcessType processType)
    {
        if (exportId <= 0)
            return false;

        return Qex.ReturnsScalar<int>()
            .WithText(@"
SELECT CASE
WHEN EXISTS (SELECT 1
            FROM [dbo].[ExportQueueItems] eq WITH(NOLOCK)
            WHERE eq.[ExportId] = @exportId
                AND eq.[Locked] = 0
                AND eq.[AgentUid] = ''
                AND eq.[ExportAction] = @exportAction)
    THEN 1
    ELSE 0
END")
            .AddIntParameter("@exportId", exportId)
            .AddIntParameter("@exportAction", (int)processType)
            .Execute() > 0;
    }

    public bool AnyPendingExports()
    {
        return Qex.ReturnsScalar<int>()
            .WithText(@"
SELECT CASE
WHEN EXISTS (SELECT 1 FROM [dbo].[ExportQueueItems] WITH(NOLOCK))
    THEN 1 ELSE 0
END")
            .Execute() > 0;
    }

    /// <summary>
    /// Unlike the overload above, only rows whose export is not cancelled and is in the Generated,
    /// Exporting or Error state count.
    /// </summary>
    public bool AnyPendingExports(ProcessType processType)
    {
        return Qex.ReturnsScalar<int>()
            .WithText(@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[ExportQueueItems] eq WITH (NOLOCK)
        JOIN [Exports] e ON eq.[ExportId] = e.[Id]
    WHERE e.[Cancelled]=0 
        AND e.[State] IN ('Generated', 'Exporting', 'Error')
        AND eq.[ExportAction] = @exportAction
)
THEN 1 ELSE 0 END")
            .AddIntParameter("@exportAction", (int)processType)
            .Execute() > 0;
    }

    public int Dequeue(int queueId)
    {
        return Qex.ReturnsNothing()
            .WithText("DELETE FROM [dbo].[ExportQueueItems] WHERE [Id]=@id")
            .AddIntParameter("@id", queueId)
            .Execute();
    }

    /// <summary>
    /// Locked rows are kept, so items an agent holds are not removed under it.
    /// </summary>
    public void DequeueAll(int exportId)
    {
        Qex.ReturnsNothing()
            .WithText(@"DELETE FROM [dbo].[ExportQueueItems] WHERE [ExportId] = @exportId AND [Locked] = 0")
            .AddIntParameter("@exportId", exportId)
            .Execute();
    }

    public void DequeueAll(IEnumerable<ExportQueueItem> items)
    {
        if(items.IsNullOrEmpty())
            return;

        // Ids are inlined into the IN list; ids 4, 7 and 9 give IN (4,7,9).
        string ids = string.Join(",", items.Select(x=>x.Id));
        string sqlDelete = $@"DELETE FROM [dbo].[ExportQueueItems] WHERE [Id] IN ({ids})";

        Qex.ReturnsNothing()
           .WithText(sqlDelete)
           .Execute();
    }

    /// <summary>
    /// Claims up to batchSize rows in Id order by locking them and stamping agentUid, returning the
    /// updated rows. batchSize is formatted into TOP {0}, and updating the CTE with OUTPUT makes
    /// selecting and claiming one statement.
    /// </summary>
    public IList<ExportQueueItem> GetBatch(int exportId, int batchSize, string agentUid, ProcessType processType)
    {
        const string sql = @"    
;WITH CTE ([Id], [ExportId], [InventoryId], [Locked], [AgentUid], [Attempts], [ExportAction], [ProcSessId])
AS 
( 
    SELECT TOP {0} [Id], [ExportId], [InventoryId], [Locked], [AgentUid], [Attempts], [ExportAction], [ProcSessId]
    FROM [dbo].[ExportQueueItems] eq
    WHERE eq.[ExportId]=@exportId
        AND eq.[Locked]=0
        AND eq.[ExportAction]=@action
        AND [AgentUid] = @agentUidToCheck
    ORDER BY [Id]
) 
UPDATE CTE
SET [Locked]=1, [AgentUid]=@agentUid
OUTPUT INSERTED.[Id], INSERTED.[ExportId], INSERTED.[InventoryId], INSERTED.[Locked], INSERTED.[AgentUid], INSERTED.[Attempts], INSERTED.ExportAction, INSERTED.ProcSessId
";
        string sqlThisAgent = $"{string.Format(sql, batchSize)}";
        // Content rows come only from the unassigned pool, while Search rows come only from those
        // already assigned to this agent, so one agent works through a whole container.
        string agentUidToCheck = processType == ProcessType.Content ? string.Empty : agentUid;
        var entries = Qex.ReturnsCollection(ParseExportQueueItem)
            .WithText(sqlThisAgent)
            .AddStringParameter("@agentUid", agentUid)
            .AddStringParameter("@agentUidToCheck", agentUidToCheck)
            .AddIntParameter("@exportId", exportId)
            .AddIntParameter("@action", (int)processType)
            .WithEstimatedNumberReturnedRows(batchSize)
            .Execute();

        // When a Search agent has nothing left assigned, the prepended statement assigns every
        // unlocked, unassigned row of the lowest CfgId container to this agent without locking
        // them. The same batch query then locks up to batchSize of those, in one command.
        if (entries.Count == 0 && processType == ProcessType.Search)
        {
            const string sqlNextAgent = @"    
-- Assign all items from next unassigned container to myself
;WITH CTE ([Id], [AgentUid])
AS
(
    SELECT [Id], [AgentUid]
    FROM [dbo].[ExportQueueItems]
    WHERE CfgId = (SELECT TOP 1 eq.[CfgId]
                   FROM [dbo].[ExportQueueItems] eq
                   WHERE eq.[ExportId]=@exportId
                       AND eq.[Locked]=0
                       AND eq.[ExportAction]=@action
                       AND [AgentUid] = ''
                   ORDER BY [CfgId])
        AND [ExportId]=@exportId
        AND [Locked]=0
        AND [ExportAction]=@action
        AND [AgentUid] = ''
)
UPDATE CTE
SET [AgentUid]=@agentUid
";
            string sqlNewAgent = $"{sqlNextAgent}{string.Format(sql, batchSize)}";
            entries = Qex.ReturnsCollection(ParseExportQueueItem)
                .WithText(sqlNewAgent)
                .AddStringParameter("@agentUid", agentUid)
                .AddStringParameter("@agentUidToCheck", agentUidToCheck)
                .AddIntParameter("@exportId", exportId)
                .AddIntParameter("@action", (int)processType)
                .WithEstimatedNumberReturnedRows(batchSize)
                .Execute();
        }
        
        return entries;
    }

    public int GetCountForExport(int exportId)
    {
        return Qex.ReturnsScalar<int>()
            .WithText(@"
SELECT COUNT(*)
FROM [dbo].[ExportQueueItems]
WHERE [ExportId] = @exportId")
            .AddIntParameter("@exportId", exportId)
            .Execute();
    }

    /// <summary>
    /// With no ORDER BY, any one qualifying export id may be returned. The filter matches the
    /// AnyPendingExports overload that takes a process type.
    /// </summary>
    public int GetFirstPendingExportId(ProcessType processType)
    {
        return Qex.ReturnsScalar<int>()
            .WithText(@"
SELECT TOP 1 eq.[ExportId] 
FROM [dbo].[ExportQueueItems] eq WITH (NOLOCK)
    JOIN [Exports] e ON eq.[ExportId] = e.[Id]
WHERE e.[Cancelled]=0 
    AND e.[State] IN ('Generated', 'Exporting', 'Error')
    AND eq.[ExportAction]= @exportAction")
                   .AddIntParameter("@exportAction", (int)processType)
                   .Execute();
    }

    /// <summary>
    /// Returns the new count read back through OUTPUT; a row at 2 attempts yields 3.
    /// </summary>
    public int IncrementAttempts(int queueId)
    {
        return Qex.ReturnsScalar<int>()
            .WithText(@"
UPDATE [dbo].[ExportQueueItems] 
SET [Attempts]=[Attempts]+1 
OUTPUT INSERTED.Attempts
WHERE [Id]=@id")
                   .AddIntParameter("@id", queueId)
                   .Execute();
    }

    /// <summary>
    /// Copies each unexported item into the queue in Ordinal order. Items whose container's FileCat
    /// equals lotusNotesFileCat get Search, all others Content. Items with no container also get
    /// Content, since the LEFT JOIN leaves FileCat null and the CASE falls to ELSE. The container
    /// id becomes the CfgId that GetBatch groups Search work by.
    /// </summary>
    public int QueueForExport(int exportId, int lotusNotesFileCat, int procSessId = 0)
    {
        string sql = $@"
INSERT INTO [dbo].[ExportQueueItems] ([ExportId], [InventoryId], [ExportAction], [CfgId], [ProcSessId])
SELECT ex.ExportId, ex.InventoryItemId,
    CASE 
        WHEN container.FileCat = {lotusNotesFileCat} THEN {(int)ProcessType.Search}
        ELSE {(int)ProcessType.Content}
    END AS ExportAction,
    ii.ContainerId,
    @procSessId
FROM ExportItems ex
INNER JOIN [InventoryItems] ii ON ex.[InventoryItemId]=ii.[Id]
LEFT JOIN [InventoryItems] container ON ii.[ContainerId] = container.[Id]
WHERE IsExported=0 AND [ExportId]=@exportId
ORDER BY ex.Ordinal
";
        Qex.ReturnsNothing()
           .WithText(sql)
           .AddIntParameter("@exportId", exportId)
           .AddIntParameter("@procSessId", procSessId)
           .Execute();

        // The count covers all queue rows of the export, including any present before this insert.
        return Qex.ReturnsScalar<int>()
            .WithText(@"
SELECT COUNT(*)
FROM [dbo].[ExportQueueItems]
WHERE [ExportId]= @exportId")
            .AddIntParameter("@exportId", exportId)
            .Execute();
    }

    public void UnlockHalfOfBatch(List<ExportQueueItem> batch)
    {
        // Search rows keep their AgentUid when unlocked so GetBatch returns them to the same
        // agent; other rows go back to the shared pool.
        const string template = @"    
UPDATE [dbo].[ExportQueueItems]
SET [Locked]=0, 
[AgentUid]=CASE WHEN ExportAction={0} THEN [AgentUid] ELSE '' END
WHERE [Id] IN ({1});";
        // The back half is released and the front half kept: with 5 items halfCount is 2, so
        // indexes 2 to 4 are unlocked and removed, leaving 2 in the list.
        int halfCount = batch.Count/2;
        int remainingCount = batch.Count - halfCount;
        List<ExportQueueItem> subset = batch.GetRange(halfCount, remainingCount);

        var ids = string.Join(", ", subset.Select(i => i.Id.ToString()));
        string sql = string.Format(template, ((int)ProcessType.Search).ToString("d"), ids);

        Qex.ReturnsNothing()
           .WithText(sql)
           .Execute();

        batch.RemoveRange(halfCount, remainingCount);
    }

    public int ValidateQueue(ICollection<string> runningAgents)
    {
        IList<string> pendingAgents = Qex.ReturnsCollection<string>()
            .WithText("SELECT DISTINCT [AgentUid] FROM [dbo].[ExportQueueItems] WHERE [AgentUid] <> ''")
            .Execute();
        if(pendingAgents.Count == 0)
            return 0;

        ICollection<string> pendingOrphanedAgents = pendingAgents.Except(runningAgents).ToList();
        if(pendingOrphanedAgents.Count == 0)
            return 0;
        
        return Qex.ReturnsScalar<int>().WithText(@"
UPDATE [dbo].[ExportQueueItems] 
SET [Locked]=0, [AgentUid]='' 
WHERE [AgentUid] IN (SELECT [Value] FROM @agentList); 
SELECT @@ROWCOUNT")
                  .AddStringListParameter("@agentList", pendingOrphanedAgents, 4000)
                  .Execute();
    }

    private static ExportQueueItem ParseExportQueueItem(DbDataReader reader)
    {
        return new ExportQueueItem()
        {
            Id = reader.GetInt32("Id"),
            ExportId = reader.GetInt32("ExportId"),
            InventoryId = reader.GetInt32("InventoryId"),
            Locked = reader.GetBoolean("Locked"),
            AgentUid = reader.GetString("AgentUid"),
            Attempts = reader.GetInt32("Attempts"),
            ExportAction = (ProcessType)reader.GetInt32("ExportAction"),
            ProcSessId = reader.GetInt32("ProcSessId")
        };
    }
}
