/*
 * Manages the imaging work queue in [img].[ImagingQueueItems], where each row points at one
 * imaging item and carries a lock flag, the owning agent id and an attempt count. Enqueue fills
 * the queue from a session's items in state 0, and GetBatch locks the next rows for one agent and
 * returns them joined with session and item details. Handled rows are removed with Dequeue or
 * DequeueLocked, while LogFailedAttempt and Reset unlock rows again. ValidateQueue releases locks
 * held by agents that are no longer running. Every unlocking path sets Locked = 0 and an empty
 * AgentUid together, which GetSessionIdToProcess relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ImagingData;
using NearNativeImagingContract;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;

namespace ImagingRepository
{
    internal sealed class ImagingQueueItemRepository : IImagingQueueItemRepository
    {
        private readonly QueryExecutor Qex;
        internal ImagingQueueItemRepository(QueryExecutor queryExecutor)
        {
            this.Qex = queryExecutor;
        }

        /// <summary>
        /// True when the queue holds any row at all, locked or not, read with NOLOCK.
        /// </summary>
        public bool AnyInQueue()
        {
            return Qex
           .ReturnsScalar<int>()
           .WithText(@"
SELECT CASE
WHEN EXISTS (SELECT TOP 1 ID FROM [img].[ImagingQueueItems] WITH(NOLOCK))
    THEN 1 ELSE 0
END")
           .Execute() > 0;
        }

        /// <summary>
        /// Removes the row whatever its lock state.
        /// </summary>
        public void Dequeue(int id)
        {
            this.Qex.ReturnsNothing()
                .WithText("DELETE FROM [img].[ImagingQueueItems] WHERE [Id]=@id")
                .AddIntParameter("@id", id)
                .Execute();
        }

        /// <summary>
        /// Removes only unlocked rows of the session, so rows currently held by an agent stay in
        /// place.
        /// </summary>
        public void DequeueAllBySessionId(int sessionId)
        {
            Qex.ReturnsNothing()
            .WithText("DELETE FROM [img].[ImagingQueueItems] WHERE [Locked] = 0 AND [ImagingSessionId] = @sessionId")
            .AddIntParameter("@sessionId", sessionId)
            .Execute();
        }

        /// <summary>
        /// Removes only rows among the given ids that are still locked, so a row unlocked in the
        /// meantime, e.g. by ValidateQueue, survives. An empty collection issues no query.
        /// </summary>
        public void DequeueLocked(ICollection<ProductionImagingQueueItem> items)
        {
            if (items.IsNullOrEmpty())
            {
                return;
            }

            Qex.ReturnsNothing()
            .WithText("DELETE FROM [img].[ImagingQueueItems] WHERE [Locked] = 1 AND [Id] IN (SELECT [Value] FROM @idList)")
            .AddIntListParameter("@idList", items.Select(i => i.Id))
            .Execute();
        }

        /// <summary>
        /// Queues every item of the session still in state 0 and returns how many rows were
        /// queued.
        /// </summary>
        public int Enqueue(int sessionId)
        {
            // SELECT @@ROWCOUNT must directly follow the INSERT, because any statement in between
            // would reset the count.
            return Qex.ReturnsScalar<int>()
            .WithText(@"
INSERT INTO [img].[ImagingQueueItems] ([ImagingSessionId], [ImagingItemId])
SELECT [ImagingSessionId], [Id]
FROM [img].[ImagingItems]
WHERE [ItemStateId]=0 AND [ImagingSessionId]=@sessionId;
SELECT @@ROWCOUNT
")
            .AddIntParameter("@sessionId", sessionId)
            .Execute();
        }

        /// <summary>
        /// Locks up to batchSize unlocked rows of the session for agentUid and returns them with
        /// their session and item data; e.g. batchSize 50 with 30 unlocked rows locks and returns
        /// 30.
        /// </summary>
        public ICollection<ProductionImagingQueueItem> GetBatch(int sessionId, int batchSize, string agentUid)
        {
            // The CTE takes the lowest Ids first, and the UPDATE through it locks them, stamps the
            // agent and increments Attempts in one statement rather than a separate read and
            // write. OUTPUT copies the updated rows into @batch, and @@ROWCOUNT right after the
            // UPDATE decides whether the joined SELECT runs at all. batchSize is formatted into
            // TOP as text rather than passed as a parameter.
            var cte = string.Format(@"
DECLARE @batch TABLE (Id INT, [ImagingSessionId] INT, [ImagingItemId] INT, [Locked] BIT, [AgentUid] nvarchar(50), [Attempts] INT, [ErrorMessage] [nvarchar](max))

;WITH CTE ([Id], [ImagingSessionId], [ImagingItemId], [Locked], [AgentUid], [Attempts], [ErrorMessage])
AS 
( 
	SELECT TOP {0} [Id], [ImagingSessionId], [ImagingItemId], [Locked], [AgentUid], [Attempts], [ErrorMessage]
	FROM [img].[ImagingQueueItems]
	WHERE [Locked]=0 AND [ImagingSessionId]=@sessionId
    ORDER BY [Id]
) 
UPDATE CTE
SET [Locked]=1, [AgentUid]=@agentUid, [Attempts]=[Attempts] + 1
OUTPUT INSERTED.[Id], INSERTED.[ImagingSessionId], INSERTED.[ImagingItemId], INSERTED.[Locked], INSERTED.[AgentUid], INSERTED.[Attempts], INSERTED.[ErrorMessage]
INTO @batch

IF @@ROWCOUNT > 0
BEGIN
     SELECT B.[Id], B.[ImagingSessionId], B.[ImagingItemId], B.[Locked], B.[AgentUid], B.[Attempts], B.[ErrorMessage], ISP.[SessionName],
		ISP.[Creator], ISP.[OutputLocation], ISP.[StateId], ISP.[OutputTypeId], ISP.[ColorTypeId], ISP.[PowerPointImagingTypeId],
		ISP.[OutputFormatId], ISP.[HorizontalResolution], ISP.[VerticalResolution], ISP.[TimeOut], ISP.[PixelFormatId], ISP.[Passwords],
		II.[DocumentIdentifier], II.[ProducedImageFileName], II.[SourceFile], II.[SourceFileTypeId], II.[TimeZoneId], II.[Password]
	 FROM @batch B	 
	 INNER JOIN [img].[ImagingSessions] ISP
	    ON B.[ImagingSessionId] = ISP.[Id]
	 INNER JOIN [img].[ImagingItems] II
	    ON B.[ImagingItemId] = II.[Id]
	 ORDER BY B.ImagingItemId
END
", batchSize);

            // Each result row is mapped by ParseProductionImagingQueueItem; agentUid is sent as
            // nvarchar(50), the same width as the @batch column.
            return Qex.ReturnsCollection<ProductionImagingQueueItem>(ParseProductionImagingQueueItem)
            .WithText(cte)
            .AddIntParameter("@sessionId", sessionId)
            .AddNVarCharParameter("@agentUid", agentUid, 50)
            .Execute();
        }

        /// <summary>
        /// Picks the session of an unlocked, unassigned queue row with a positive session id; with
        /// no ORDER BY, which session is chosen is not fixed when several qualify.
        /// </summary>
        public int GetSessionIdToProcess()
        {
            return Qex.ReturnsScalar<int>()
            .WithText(@"
SELECT TOP 1 [ImagingSessionId]
FROM [img].[ImagingQueueItems] WITH(NOLOCK)
WHERE [Locked] = 0 AND [ImagingSessionId]>0 AND [AgentUid] = ''
")
            .Execute();
        }

        /// <summary>
        /// Records the error and releases the row so a later GetBatch can claim it again, while
        /// Attempts keeps the value GetBatch raised. A null message is stored as an empty string.
        /// </summary>
        public void LogFailedAttempt(int id, string message)
        {
            Qex.ReturnsNothing()
            .WithText(@"
UPDATE [img].[ImagingQueueItems] 
SET [ErrorMessage] = @message, [Locked] = 0, [AgentUid] = '' 
WHERE [Id] = @id
")
            .AddIntParameter("@id", id)
            .AddStringParameter("@message", message ?? string.Empty)
            .Execute();
        }

        /// <summary>
        /// Releases the given rows and, unlike LogFailedAttempt, sets Attempts back to 0; an empty
        /// collection issues no query.
        /// </summary>
        public void Reset(ICollection<ProductionImagingQueueItem> items)
        {
            if (items.IsNullOrEmpty())
            {
                return;
            }

            Qex.ReturnsNothing()
            .WithText(@"
UPDATE [img].[ImagingQueueItems] 
SET [Locked]=0, [AgentUid]='', [Attempts]=0
WHERE [Id] IN (SELECT [Value] FROM @idList)
")
            .AddIntListParameter("@idList", items.Select(i => i.Id))
            .Execute();
        }

        /// <summary>
        /// Finds agents that hold locks but are not in runningAgents, unlocks their rows and
        /// returns how many rows were released. It returns 0 when nothing is locked or when every
        /// lock owner is running.
        /// </summary>
        public int ValidateQueue(IEnumerable<string> runningAgents)
        {
            const string sqlGetAgents = @"
SELECT DISTINCT [AgentUid] 
FROM [img].[ImagingQueueItems] 
WHERE [Locked] = 1 AND [ImagingSessionId]>0
";
            var lockedAgents = Qex.ReturnsCollection<string>()
                   .WithText(sqlGetAgents)
                   .Execute();

            if (lockedAgents.Count == 0)
            {
                return 0;
            }

            // Except is a set difference that also drops duplicates, e.g. locked {A, B} and
            // running {A} leave {B}.
            var orphanAgents = lockedAgents.Except(runningAgents).ToList();

            if (orphanAgents.Count == 0)
            {
                return 0;
            }

            // Builds a quoted literal list with single quotes doubled, e.g. agents B and O'x
            // become 'B','O''x'; a null agent becomes ''.
            var orphansListStr = "'" + string.Join("','", orphanAgents.Select(a => (a ?? string.Empty).Replace("'", "''"))) + "'";

            // The count is selected right after the UPDATE, so it reports only the rows released
            // here.
            var sqlResetOrphans = $@"
UPDATE [img].[ImagingQueueItems] 
SET [Locked]=0, [AgentUid]='' 
WHERE [Locked]=1 AND [ImagingSessionId]>0
    AND [AgentUid] IN ({orphansListStr}); 
SELECT @@ROWCOUNT";

            return Qex.ReturnsScalar<int>()
                .WithText(sqlResetOrphans)
                .Execute();
        }

        /// <summary>
        /// Maps one row of GetBatch's final SELECT, so the column names read here must match that
        /// SELECT's list. Byte state and type ids are cast straight to their enums, OutputLocation
        /// and ProducedImageFileName use the nullable accessor, and TimeOut is read with 0 passed
        /// as the fallback argument.
        /// </summary>
        private static ProductionImagingQueueItem ParseProductionImagingQueueItem(System.Data.Common.DbDataReader reader)
        {
            // The session's Passwords column is one string split on ListSeparator with empty
            // pieces dropped, and GetPasswords then merges it with the item's own password.
            var input = new ProductionImagingQueueItem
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
                State = (ImagingSessionState)reader.GetByte("StateId"),
                OutputType = (ImageOutputType)reader.GetByte("OutputTypeId"),
                ColorType = (ColorType)reader.GetByte("ColorTypeId"),
                OutputFormat = (ImageOutputFormat)reader.GetByte("OutputFormatId"),
                HorizontalResolution = reader.GetInt32("HorizontalResolution"),
                VerticalResolution = reader.GetInt32("VerticalResolution"),
                TimeOut = reader.GetInt32("TimeOut", 0),
                PixelFormat = (PixelFormat)reader.GetByte("PixelFormatId"),
                Passwords = GetPasswords(reader.GetString("Passwords").Split(new string[] { ListSeparator }, StringSplitOptions.RemoveEmptyEntries).ToList(), reader.GetString("Password")),
                DocumentIdentifier = reader.GetGuid("DocumentIdentifier"),
                ProducedImageFileName = reader.GetStringNullable("ProducedImageFileName"),
                SourceFile = reader.GetString("SourceFile"),
                SourceFileTypeId = reader.GetInt32("SourceFileTypeId"),
                TimeZoneId = reader.GetString("TimeZoneId"),
                PowerPointType = (PowerPointImagingType)reader.GetByte("PowerPointImagingTypeId"),
            };
            return input;
        }

        /// <summary>
        /// Puts the item password first, then appends session passwords not already present; Union
        /// also drops repeats within the session list. E.g. item "p1" and session ["p2","p1","p2"]
        /// give ["p1","p2"], and an empty item password leaves only the distinct session passwords.
        /// </summary>
        private static IList<string> GetPasswords(IList<string> sessionPasswords, string itemPassword)
        {
            IList<string> passwords = new List<string>();
            if (!string.IsNullOrEmpty(itemPassword))
            {
                passwords.Add(itemPassword);
            }

            if (!sessionPasswords.IsNullOrEmpty())
            {
                passwords = passwords.Union(sessionPasswords).ToList();
            }

            return passwords;
        }

        /// <summary>
        /// Separator between entries of the session Passwords column: the one-character string for
        /// code point 11.
        /// </summary>
        private static readonly string ListSeparator = char.ConvertFromUtf32(11);
    }
}
