/*
 * Manages the resizing work queue table. Rows are copied in per session from imaging items in
 * resizing state 0, then claimed in batches by an agent that locks them and raises their attempt
 * count. Claimed rows are later deleted, released with an error message, or reset, and
 * ValidateQueue releases rows held by agents that are no longer running. GetBatch joins session
 * and item data, which ParseProductionResizingQueueItem maps into queue items.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using ImagingData;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace ImagingRepository
{
    internal sealed class ResizingQueueItemRepository : IResizingQueueItemRepository
    {
        private readonly QueryExecutor Qex;

        internal ResizingQueueItemRepository(QueryExecutor queryExecutor)
        {
            Qex = queryExecutor;
        }

        /// <summary>
        /// Counts any row, locked or not; NOLOCK keeps the check from waiting on writers but may
        /// let it see uncommitted rows.
        /// </summary>
        public bool AnyInQueue()
        {
            var sql = @"
SELECT CASE
WHEN EXISTS (SELECT TOP 1 ID FROM [img].[ResizingQueueItems] WITH(NOLOCK))
    THEN 1 ELSE 0
END";

            var count = Qex
                .ReturnsScalar<int>()
                .WithText(sql)
                .Execute();

            return count > 0;
        }

        public void Dequeue(int id)
        {
            const string sql = "DELETE FROM [img].[ResizingQueueItems] WHERE [Id] = @id";

            Qex.ReturnsNothing()
                .WithText(sql)
                .AddIntParameter("@id", id)
                .Execute();
        }

        /// <summary>
        /// Only unlocked rows go, so rows already claimed through GetBatch stay until
        /// DequeueLocked, Dequeue or a release.
        /// </summary>
        public void DequeueAllBySessionId(int sessionId)
        {
            const string sql = "DELETE FROM [img].[ResizingQueueItems] WHERE [Locked] = 0 AND [ImagingSessionId] = @sessionId";

            Qex.ReturnsNothing()
                .WithText(sql)
                .AddIntParameter("@sessionId", sessionId)
                .Execute();
        }

        /// <summary>
        /// A null or empty list returns before any query; a row released in the meantime by
        /// ValidateQueue or LogFailedAttempt is no longer locked and stays queued.
        /// </summary>
        public void DequeueLocked(ICollection<ProductionImagingQueueItem> items)
        {
            if (items.IsNullOrEmpty())
            {
                return;
            }

            const string sql = @"
DELETE FROM [img].[ResizingQueueItems] WHERE [Locked] = 1 AND [Id] IN (SELECT [Value] FROM @idList)";

            Qex.ReturnsNothing()
                .WithText(sql)
                .AddIntListParameter("@idList", items.Select(i => i.Id))
                .Execute();
        }

        /// <summary>
        /// Queues every item of the session still in resizing state 0; nothing skips items already
        /// queued, so a second call adds them again.
        /// </summary>
        public int Enqueue(int sessionId)
        {
            const string sql = @"
INSERT INTO [img].[ResizingQueueItems] ([ImagingSessionId], [ImagingItemId])
SELECT [ImagingSessionId], [Id]
FROM [img].[ImagingItems]
WHERE [ImagingSessionId] = @sessionId AND [ResizingItemStateId] = 0;
SELECT @@ROWCOUNT
";

            // A plain INSERT returns no result set, so the trailing SELECT reports the inserted
            // row count.
            var result = Qex.ReturnsScalar<int>()
                .WithText(sql)
                .AddIntParameter("@sessionId", sessionId)
                .Execute();

            return result;
        }

        public ICollection<ProductionImagingQueueItem> GetBatch(int sessionId, int batchSize, string agentUid)
        {
            var sql = $@"
DECLARE @batch TABLE (Id INT, [ImagingSessionId] INT, [ImagingItemId] INT, [Locked] BIT, [AgentUid] nvarchar(50), [Attempts] INT, [ErrorMessage] nvarchar(max))

;WITH cte ([Id], [ImagingSessionId], [ImagingItemId], [Locked], [AgentUid], [Attempts], [ErrorMessage])
AS 
( 
	SELECT TOP {batchSize} [Id], [ImagingSessionId], [ImagingItemId], [Locked], [AgentUid], [Attempts], [ErrorMessage]
	FROM [img].[ResizingQueueItems]
	WHERE [Locked] = 0 AND [ImagingSessionId] = @sessionId
    ORDER BY [Id]
) 
UPDATE cte
SET [Locked] = 1, [AgentUid] = @agentUid, [Attempts] = [Attempts] + 1
OUTPUT INSERTED.[Id], INSERTED.[ImagingSessionId], INSERTED.[ImagingItemId], INSERTED.[Locked], INSERTED.[AgentUid], INSERTED.[Attempts], INSERTED.[ErrorMessage]
INTO @batch

IF @@ROWCOUNT > 0
BEGIN
     SELECT b.[Id], b.[ImagingSessionId], b.[ImagingItemId], b.[Locked], b.[AgentUid], b.[Attempts], b.[ErrorMessage], 
        rs.[SessionName], rs.[Creator], rs.[OutputLocation], rs.[StateId], rs.[ResizingTypeId], 
        ri.[DocumentIdentifier], ri.[SourceFile], ri.[ResizingItemStateId]
	 FROM @batch b	 
	 INNER JOIN [img].[ImagingSessions] rs
	    ON b.[ImagingSessionId] = rs.[Id]
	 INNER JOIN [img].[ImagingItems] ri
	    ON b.[ImagingItemId] = ri.[Id]
	 ORDER BY b.ImagingItemId
END
";

            // Claimed rows return joined to their session and item, ordered by ImagingItemId; when
            // nothing was claimed, such as with batchSize 0, the IF skips the SELECT and no result
            // set is produced.
            return Qex.ReturnsCollection(ParseProductionResizingQueueItem)
                .WithText(sql)
                .AddIntParameter("@sessionId", sessionId)
                .AddNVarCharParameter("@agentUid", agentUid, 50)
                .Execute();
        }

        /// <summary>
        /// Matches only rows whose AgentUid is empty, the value written on release by Reset,
        /// LogFailedAttempt and ValidateQueue; with no ORDER BY, which session is returned is not
        /// fixed.
        /// </summary>
        public int GetSessionIdToProcess()
        {
            const string sql =
@"
SELECT TOP 1 [ImagingSessionId]
FROM [img].[ResizingQueueItems] WITH(NOLOCK)
WHERE [Locked] = 0 AND [ImagingSessionId] > 0 AND [AgentUid] = ''
";

            return Qex.ReturnsScalar<int>()
                .WithText(sql)
                .Execute();
        }

        /// <summary>
        /// Puts the row back for any agent; null messages are stored as empty, and Attempts keeps
        /// the count GetBatch raised, unlike Reset.
        /// </summary>
        public void LogFailedAttempt(int id, string message)
        {
            const string sql =
@"
UPDATE [img].[ResizingQueueItems] 
SET [ErrorMessage] = @message, [Locked] = 0, [AgentUid] = '' 
WHERE [Id] = @id
";

            Qex.ReturnsNothing()
                .WithText(sql)
                .AddIntParameter("@id", id)
                .AddStringParameter("@message", message ?? String.Empty)
                .Execute();
        }

        /// <summary>
        /// Listed rows are unlocked and their Attempts set back to 0 whether or not they were
        /// locked.
        /// </summary>
        public void Reset(ICollection<ProductionImagingQueueItem> items)
        {
            if (items.IsNullOrEmpty())
            {
                return;
            }

            const string sql =
@"
UPDATE [img].[ResizingQueueItems] 
SET [Locked ]= 0, [AgentUid] = '', [Attempts] = 0
WHERE [Id] IN (SELECT [Value] FROM @idList)
";

            Qex.ReturnsNothing()
                .WithText(sql)
                .AddIntListParameter("@idList", items.Select(i => i.Id))
                .Execute();
        }

        /// <summary>
        /// Returns how many rows were released, or 0 when nothing is locked or every locking agent
        /// is running; rows locked by A, B and C with A and C running release only B's rows.
        /// </summary>
        public int ValidateQueue(IEnumerable<string> runningAgents)
        {
            const string sql01 =
@"
SELECT DISTINCT [AgentUid] 
FROM [img].[ResizingQueueItems] 
WHERE [Locked] = 1 AND [ImagingSessionId] > 0
";

            var lockedByAgents = Qex.ReturnsCollection<string>()
                .WithText(sql01)
                .Execute();

            if (lockedByAgents.Count == 0)
            {
                return 0;
            }

            // Except yields distinct ids using case-sensitive comparison and throws if
            // runningAgents is null.
            var timedoutAgents = lockedByAgents.Except(runningAgents).ToList();

            if (timedoutAgents.Count == 0)
            {
                return 0;
            }

            // Ids are embedded as quoted literals with single quotes doubled and null made empty,
            // so b'c and d become 'b''c','d'.
            var timedoutString = "'" + String.Join("','", timedoutAgents.Select(a => (a ?? String.Empty).Replace("'", "''"))) + "'";

            var sql02 = $@"
UPDATE [img].[ResizingQueueItems] 
SET [Locked] = 0, [AgentUid] = '' 
WHERE [Locked] = 1 AND [ImagingSessionId] > 0
    AND [AgentUid] IN ({timedoutString}); 
SELECT @@ROWCOUNT";

            var result = Qex.ReturnsScalar<int>()
                .WithText(sql02)
                .Execute();

            return result;
        }

        /// <summary>
        /// Reads columns by name; the byte state columns are cast to their enums without range
        /// checks, and only OutputLocation uses the nullable getter.
        /// </summary>
        private static ProductionImagingQueueItem ParseProductionResizingQueueItem(DbDataReader reader)
        {
            var item = new ProductionImagingQueueItem
            {
                Id = reader.GetInt32("Id"),
                ImagingSessionId = reader.GetInt32("ImagingSessionId"),
                ImagingItemId = reader.GetInt32("ImagingItemId"),
                Locked = reader.GetBoolean("Locked"),
                AgentUid = reader.GetString("AgentUid"),
                Attempts = reader.GetInt32("Attempts"),
                ErrorMessage = reader.GetString("ErrorMessage"),
                SessionName = reader.GetString("SessionName"),
                Creator = reader.GetString("Creator"),
                OutputLocation = reader.GetStringNullable("OutputLocation"),
                State = (NearNativeImagingContract.ImagingSessionState)reader.GetByte("StateId"),
                ResizingState = (NearNativeImagingContract.ResizingItemState)reader.GetByte("ResizingItemStateId"),
                ResizingType = (NearNativeImagingContract.ResizingTypes)reader.GetByte("ResizingTypeId"),
                DocumentIdentifier = reader.GetGuid("DocumentIdentifier"),
                SourceFile = reader.GetString("SourceFile"),
            };
            return item;
        }
    }
}
