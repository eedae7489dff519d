/*
 * Reads and writes imaging session rows in [img].[ImagingSessions] through one shared query
 * executor, building SQL for each operation and mapping result rows back into session or status
 * objects. A new session is inserted in the Created state. It is then moved to Pending or
 * ResizingPending with its item count captured, advanced by state updates that stamp start times,
 * and has its processed or resized counters incremented. The status query joins per-session
 * failure counts from [img].[ImagingItems] and works out throughput and remaining time inside SQL.
 * Sessions with no rows left in a queue table can be found and then marked with FinalizeSession.
 * Passwords are stored as one string joined on a vertical tab and split apart again when read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using ImagingData;
using ImagingData.Status;
using NearNativeImagingContract;
using NearNativeImagingContract.DataObjects;
using NearNativeImagingContract.Status;

namespace ImagingRepository
{
    /// <summary>
    /// Repository used to retrieve and update Session data.
    /// </summary>
    internal sealed class ImagingSessionRepository : IImagingSessionRepository
    {
        /// <summary>
        /// Var used to replace SQL statement
        /// </summary>
        private const string SqlPlaceholder = "--SqlPlaceholder";

        // Used to separate the list of passwords
        private static readonly string ListSeparator = "\v";

        /// <summary>
        /// Every method starts its fluent query chain from this executor, choosing ReturnsScalar,
        /// ReturnsCollection or ReturnsNothing to match the kind of result it needs.
        /// </summary>
        private readonly QueryExecutor Qex;

        /// <summary>
        /// Creates a new instance of ImagingSessionRepository.
        /// </summary>
        /// <param name="queryExecutor">Query executor.</param>
        internal ImagingSessionRepository(QueryExecutor queryExecutor)
        {
            this.Qex = queryExecutor;
        }

        /// <inheritdoc />
        public int AddImagingSession(INewImagingSession imgSession)
        {
            // OUTPUT INSERTED.[Id] makes the insert itself return the generated identity, so no
            // second query is needed to learn the new id. Created is set by GETUTCDATE(), so it
            // comes from the database clock in UTC.
            const string reText =
@"
INSERT INTO [img].[ImagingSessions] ([SessionName], [Creator], [OutputLocation], [CaseIdentifier], [Created], [StateId], [OutputTypeId], [ColorTypeId],
[OutputFormatId], [HorizontalResolution], [VerticalResolution], [TimeOut], [PixelFormatId], [Passwords], [ResizingTypeId], [PowerPointImagingTypeId])
OUTPUT INSERTED.[Id]
VALUES  (
@sessionName, @creator, @outputLocation, @caseIdentifier, GETUTCDATE(), @state, @outputType, @colorType,
@outputFormat, @horizontalResolution, @verticalResolution, @timeOut, @pixelFormat, @passwords, @resizingType, @powerPointType
)";

            // The state is always written as Created, whatever the input holds. Each enum is cast
            // to byte, so its value must fit 0–255. A null or empty password list is stored as an
            // empty string, and ["a","b"] is stored as "a" + "\v" + "b".
            int sessionId = Qex.ReturnsScalar<int>()
                .WithText(reText)
                .AddStringParameter("@sessionName", imgSession.SessionName)
                .AddStringParameter("@creator", imgSession.Creator)
                .AddStringParameter("@outputLocation", imgSession.OutputLocation)
                .AddStringParameter("@caseIdentifier", imgSession.CaseIdentifier)
                .AddByteParameter("@state", (byte)ImagingSessionState.Created)
                .AddByteParameter("@outputType", (byte)imgSession.OutputType)
                .AddByteParameter("@colorType", (byte)imgSession.ColorType)
                .AddByteParameter("@outputFormat", (byte)imgSession.OutputFormat)
                .AddIntParameter("@horizontalResolution", imgSession.HorizontalResolution)
                .AddIntParameter("@verticalResolution", imgSession.VerticalResolution)
                .AddIntNullableParameter("@timeOut", imgSession.TimeOut)
                .AddByteParameter("@pixelFormat", (byte)imgSession.PixelFormat)
                .AddStringParameter("@passwords", imgSession.Passwords.IsNullOrEmpty() ? string.Empty : string.Join(ListSeparator, imgSession.Passwords))
                .AddByteParameter("@resizingType", (byte)imgSession.ResizingType)
                .AddByteParameter("@powerPointType", (byte)imgSession.PowerPointType)
                .Execute();
            // The scalar returned by the OUTPUT clause is the caller's handle for every later call
            // on this session.
            return sessionId;
        }

        /// <inheritdoc />
        public void FinalizeSession(int sessionId, ImagingSessionState? state = null, string message = null, bool isFinalized = true)
        {
            // The SET clause only gets the optional pieces whose values were supplied. A null
            // state keeps the current StateId, and a null message keeps ErrorMessage. An empty
            // message is not null, so it still overwrites ErrorMessage.
            string sessionState = !state.HasValue ? string.Empty : ", [StateId] = @state";
            string errorMessage = message == null ? string.Empty : ", [ErrorMessage] = @message";

            // isFinalized is written into the text as the literal 1 or 0. For example, a state
            // with a null message and the default isFinalized gives "SET [IsFinalized] = 1,
            // [LastUpdated] = GETUTCDATE() , [StateId] = @state".
            string q = $@"
UPDATE [img].[ImagingSessions]
SET [IsFinalized] = {(isFinalized ? 1 : 0)}, [LastUpdated] = GETUTCDATE() {sessionState} {errorMessage}
WHERE [Id] = @sessionId
";

            // The If steps add @state and @message under the same conditions that put those names
            // into the text, so the parameters always match the placeholders in the statement.
            Qex.ReturnsNothing()
            .WithText(q)
            .AddIntParameter("@sessionId", sessionId)
            .If(state.HasValue, qcb => qcb.AddByteParameter("@state", (byte)state.Value))
            .If(message != null, qcb => qcb.AddStringParameter("@message", message))
            .Execute();
        }
        
        /// <inheritdoc />
        public IImagingSession GetImagingSessionById(int sessionId)
        {
            // The column list matches the names read by ParseImagingSession, so a column added
            // there must also be added here and in GetSessions.
            return Qex.ReturnsScalar(ParseImagingSession)
                      .WithText(@"
SELECT [Id], [SessionName], [Creator], [OutputLocation], [CaseIdentifier], [Created], [StateId], [TotalDocsToBeImaged],
[ProcessedDocuments], [ProcessedPages], [OutputTypeId], [ColorTypeId], [OutputFormatId], [HorizontalResolution],
[VerticalResolution], [TimeOut], [SessionStartTime], [LastUpdated], [ErrorMessage], [PixelFormatId], [Passwords],
[ResizingTypeId], [ResizingStartTime], [TotalDocsToBeResized], [ResizedDocuments], [ResizedPages], [PowerPointImagingTypeId]
FROM [img].[ImagingSessions]
WHERE [Id]=@sessionId
")
                      .AddIntParameter("@sessionId", sessionId)
                      .Execute();
        }

        /// <inheritdoc />
        public int GetPendingImagingSessionId()
        {
            // Among sessions in the Pending state, the one with the lowest Id is returned, so
            // pending sessions are picked up in Id order.
            return Qex.ReturnsScalar<int>()
                      .WithText(@"
SELECT TOP 1 COALESCE([Id], 0)
FROM [img].[ImagingSessions]
WHERE [StateId] = @state 
ORDER BY [Id]
")
                       .AddByteParameter("@state", (byte)ImagingSessionState.Pending)
                       .Execute();
        }

        /// <inheritdoc />
        public int GetPendingResizingSessionId()
        {
            // Works like GetPendingImagingSessionId but for the ResizingPending state, also taking
            // the lowest Id first.
            return Qex.ReturnsScalar<int>()
                      .WithText(@"
SELECT TOP 1 COALESCE([Id], 0)
FROM [img].[ImagingSessions]
WHERE [StateId] = @state 
ORDER BY [Id]
")
                        .AddByteParameter("@state", (byte)ImagingSessionState.ResizingPending)
                        .Execute();
        }

        /// <inheritdoc />
        public IEnumerable<IImagingSession> GetSessions(IEnumerable<ImagingSessionState> states)
        {
            // Returning early avoids running the query with an empty IN () list, which SQL Server
            // would reject.
            if (states.IsNullOrEmpty())
                return Enumerable.Empty<IImagingSession>();

            // The states are written into the SQL as their numeric enum values joined by commas.
            // They come from an enum, so only digits and commas go into the text.
            string stateValues = string.Join(",", states.Select(x => (int)x));
            var sql = $@"
SELECT [Id], [SessionName], [Creator], [OutputLocation], [CaseIdentifier], [Created], [StateId], [TotalDocsToBeImaged],
[ProcessedDocuments], [ProcessedPages], [OutputTypeId], [ColorTypeId], [OutputFormatId], [HorizontalResolution],
[VerticalResolution], [TimeOut], [SessionStartTime], [LastUpdated], [ErrorMessage], [PixelFormatId], [Passwords],
[ResizingTypeId], [ResizingStartTime], [TotalDocsToBeResized], [ResizedDocuments], [ResizedPages], [PowerPointImagingTypeId]
FROM [img].[ImagingSessions]
WHERE [StateId] IN ({stateValues})
";

            // The estimated row count is only a buffer hint based on the number of states. Several
            // sessions can share a state, so more rows than that can come back.
            return Qex.ReturnsCollection(ParseImagingSession)
                      .WithText(sql)
                      .WithEstimatedNumberReturnedRows(states.Count())
                      .Execute();
        }

        /// <inheritdoc />
        public ImagingSessionState GetSessionState(int sessionId)
        {
            // Only StateId is read, and it is read as a byte to match how it was written.
            return Qex.ReturnsScalar(r => (ImagingSessionState)r.GetByte("StateId"))
                      .WithText(@"
SELECT [StateId]
FROM [img].[ImagingSessions]
WHERE [Id]=@sessionId
")
                      .AddIntParameter("@sessionId", sessionId)
                      .Execute();
        }

        /// <inheritdoc />
        public IEnumerable<ISessionStatus> GetSessionStatus(IEnumerable<ImagingSessionState> states, int sessionId)
        {
            // As in GetSessions, a null or empty state list returns no rows without sending an IN
            // () clause to the database.
            if (states.IsNullOrEmpty()) return Enumerable.Empty<ISessionStatus>();
            // Failed items are counted per session in the CTE. "--SqlPlaceholder" and
            // "--SessionIdPlaceholder" are SQL comments, so with sessionId 0 they stay inert and
            // every session in the listed states is returned. A nonzero id narrows both the
            // failure count and the session row to that one session. Time remaining is the pages
            // still to do (at the average pages per document so far) divided by the page throughput.
            string reText = @"
        ;WITH CTE AS
(SELECT ImagingSessionId, ItemStateId, COUNT(*) as TotalFailures
FROM [img].[ImagingItems]
WHERE ItemStateId = @itemState --SqlPlaceholder
GROUP BY ImagingSessionId, ItemStateId
)

SELECT ISP.Id, ISP.SessionName, ISP.StateId, ISP.TotalDocsToBeImaged, ISP.ProcessedDocuments, ISP.ProcessedPages,
ISP.Created, ISP.SessionStartTime, ISP.Creator,
ISNULL(CTE.TotalFailures, 0) AS TotalFailures,
IIF (ISP.SessionStartTime IS NULL OR ISP.LastUpdated IS NULL OR DATEDIFF (SECOND, ISP.LastUpdated, ISP.SessionStartTime) = 0, 0,
CAST (CAST (ISP.ProcessedPages AS DECIMAL) / ABS(DATEDIFF (SECOND, ISP.LastUpdated, ISP.SessionStartTime)) AS FLOAT) ) AS PageThroughput,
IIF (ISP.ProcessedDocuments = 0 OR ISP.ProcessedPages = 0 OR ISP.ProcessedDocuments = ISP.TotalDocsToBeImaged OR ISP.SessionStartTime IS NULL OR ISP.LastUpdated IS NULL OR DATEDIFF (SECOND, ISP.LastUpdated, ISP.SessionStartTime) = 0, 0,
CAST ((ISP.TotalDocsToBeImaged - ISP.ProcessedDocuments) * (CAST (ISP.ProcessedPages AS DECIMAL)/ISP.ProcessedDocuments)
 / (CAST (ISP.ProcessedPages AS DECIMAL) / ( ABS(DATEDIFF (SECOND, ISP.LastUpdated, ISP.SessionStartTime)))) AS FLOAT) ) AS TimeRemainingInSeconds
FROM [img].[ImagingSessions] ISP
LEFT JOIN CTE 
ON ISP.Id = CTE.ImagingSessionId
WHERE ISP.StateId IN ({0}) --SessionIdPlaceholder
GROUP BY ISP.Id, ISP.SessionName, ISP.StateId, ISP.TotalDocsToBeImaged, ISP.ProcessedDocuments,  ISP.ProcessedPages, 
ISP.Created, ISP.SessionStartTime, ISP.Creator, CTE.TotalFailures, ISP.LastUpdated, ISP.SessionStartTime
"
          .Replace(SqlPlaceholder,sessionId!=0 ? " AND ImagingSessionId = @sessionId" : "")
          .Replace("--SessionIdPlaceholder", sessionId != 0 ? " AND ISP.Id = @sessionId" : "")
          ;

            // The states are joined as byte values here, which print the same digits as the int
            // values used in GetSessions.
            string stateValues = string.Join(",", states.Select(x => (byte)x));
            // string.Format only fills in {0}, because the SQL holds no other braces. The
            // session-id fragments were put in by the Replace calls before this step.
            var sql = string.Format(reText, stateValues);

            // Worked example: a session started 300 s before LastUpdated, with 600 pages across 4
            // of 10 documents, gets a throughput of 600/300 = 2 pages/s. Its remaining time is
            // (10-4) × 150 pages/doc ÷ 2 = 450 s. Zero elapsed seconds or zero processed documents
            // give 0 instead of dividing by zero. @sessionId is added only when the id fragments
            // were put into the text.
            return Qex.ReturnsCollection(ParseStatusInfo)
                .WithText(sql)
                .AddIntParameter("@itemState", (int)ImagingItemState.Fail) // In both cases, we will count only failed items
                .WithEstimatedNumberReturnedRows(states.Count()) // Define results buffer here based on expected results (basically the amount of sessions).
                .If(sessionId != 0, q => q.AddIntParameter("@sessionId", sessionId))
                .Execute();   
        }

        /// <inheritdoc />
        public void SetImagingSessionPending(int sessionId)
        {
            // COUNT(*) always yields one row, so the joined UPDATE still runs for a session with
            // no items and sets TotalDocsToBeImaged to 0. Every item of the session is counted,
            // whatever its state.
            Qex.ReturnsNothing()
            .WithText(@"
;WITH ItemCount AS
(
    SELECT COUNT(*) AS [Total] FROM [img].[ImagingItems] WHERE [ImagingSessionId] = @sessionId
)
UPDATE session 
SET [StateId] = @state, [TotalDocsToBeImaged] = ItemCount.[Total], [LastUpdated] = GETUTCDATE()
FROM [img].[ImagingSessions] session, ItemCount
WHERE session.[Id] = @sessionId
")
            .AddIntParameter("@sessionId", sessionId)
            .AddByteParameter("@state", (byte)ImagingSessionState.Pending)
            .Execute();
        }

        /// <inheritdoc />
        public void SetResizingSessionPending(int sessionId)
        {
            // Matches SetImagingSessionPending but stores the count in TotalDocsToBeResized and
            // sets ResizingPending. It counts the same ImagingItems rows.
            Qex.ReturnsNothing()
            .WithText(@"
;WITH ItemCount AS
(
    SELECT COUNT(*) AS [Total] FROM [img].[ImagingItems] WHERE [ImagingSessionId] = @sessionId
)
UPDATE session 
SET [StateId] = @state, [TotalDocsToBeResized] = ItemCount.[Total], [LastUpdated] = GETUTCDATE()
FROM [img].[ImagingSessions] session, ItemCount
WHERE session.[Id] = @sessionId
")
            .AddIntParameter("@sessionId", sessionId)
            .AddByteParameter("@state", (byte)ImagingSessionState.ResizingPending)
            .Execute();
        }

        /// <inheritdoc />
        public void UpdateErrorMessage(int sessionId, ImagingSessionState newState, string message)
        {
            // The state and the message are set together. A null message is stored as an empty
            // string, so ErrorMessage is cleared rather than left as it was.
            Qex.ReturnsNothing()
            .WithText(@"
UPDATE [img].[ImagingSessions]
SET [StateId] = @state, [ErrorMessage] = @message, [LastUpdated] = GETUTCDATE()
WHERE [Id] = @sessionId
")
            .AddByteParameter("@state", (byte)newState)
            .AddStringParameter("@message", message ?? string.Empty)
            .AddIntParameter("@sessionId", sessionId)
            .Execute();
        }

        /// <inheritdoc />
        public void UpdateImagingSessionState(int sessionId, ImagingSessionState state)
        {
            string updateStartTimeSql; 

            // Entering InProgress stamps SessionStartTime, and entering ResizingInProgress stamps
            // ResizingStartTime. Any other state leaves both untouched. Entering InProgress again
            // overwrites the start time, which changes the throughput that GetSessionStatus works
            // out from it.
            switch (state)
            {
                case ImagingSessionState.ResizingInProgress:
                    updateStartTimeSql = " , [ResizingStartTime] = GETUTCDATE()";
                    break;
                case ImagingSessionState.InProgress:
                    updateStartTimeSql = " , [SessionStartTime] = GETUTCDATE()";
                    break;
                default:
                    updateStartTimeSql = string.Empty;
                    break;
            }

            string q = @"
UPDATE [img].[ImagingSessions]
SET [StateId] = @state, [LastUpdated] =  GETUTCDATE() " + updateStartTimeSql + @"
WHERE [Id] = @sessionId
";
            // The state is sent as an int here, while the other methods send a byte. Either way
            // the same number is stored in StateId.
            Qex.ReturnsNothing()
                .WithText(q)
                .AddIntParameter("@state", (int)state)
                .AddIntParameter("@sessionId", sessionId)
                .Execute();
        }

        /// <inheritdoc />
        public void UpdateProcessedDocuments(int sessionId, int processedDocs, int processedPages)
        {
            // The arguments are deltas added inside one UPDATE, not totals. Two calls with (2, 30)
            // add 4 documents and 60 pages, and concurrent callers add up in the database without
            // a read-modify-write in code.
            Qex.ReturnsNothing()
            .WithText(@"
UPDATE [img].[ImagingSessions]
SET [ProcessedDocuments] = [ProcessedDocuments] + @processedDocs, [ProcessedPages] = [ProcessedPages] + @processedPages, [LastUpdated] = GETUTCDATE()
WHERE [Id] = @sessionId
")
            .AddIntParameter("@processedDocs", processedDocs)
            .AddIntParameter("@processedPages", processedPages)
            .AddIntParameter("@sessionId", sessionId)
            .Execute();
        }

        /// <inheritdoc />
        public void UpdateResizedDocuments(int sessionId, int resizedDocs, int resizedPages)
        {
            // Works the same way as UpdateProcessedDocuments for the resizing counters: the
            // arguments are added to ResizedDocuments and ResizedPages.
            Qex.ReturnsNothing()
            .WithText(@"
UPDATE [img].[ImagingSessions]
SET [ResizedDocuments] = [ResizedDocuments] + @resizedDocs, [ResizedPages] = [ResizedPages] + @resizedPages, [LastUpdated] = GETUTCDATE()
WHERE [Id] = @sessionId
")
            .AddIntParameter("@resizedDocs", resizedDocs)
            .AddIntParameter("@resizedPages", resizedPages)
            .AddIntParameter("@sessionId", sessionId)
            .Execute();
        }

        /// <summary>
        /// Maps a row by column name, so every query using it must select all of these columns.
        /// Passwords are split on the vertical tab with empty entries removed. A stored empty
        /// string becomes an empty list, and any empty password in the original list is dropped.
        /// </summary>
        private static ImagingSession ParseImagingSession(System.Data.Common.DbDataReader reader)
        {
            return new ImagingSession()
            {
                Id = reader.GetInt32("Id"),
                SessionName = reader.GetString("SessionName"),
                Creator = reader.GetString("Creator"),
                OutputLocation = reader.GetString("OutputLocation"),
                CaseIdentifier = reader.GetString("CaseIdentifier"),
                Created = reader.GetDateTime("Created"),
                State = (ImagingSessionState)reader.GetByte("StateId"),
                TotalDocsToBeImaged = reader.GetInt32("TotalDocsToBeImaged"),
                ProcessedDocuments = reader.GetInt32("ProcessedDocuments"),
                ProcessedPages = reader.GetInt32("ProcessedPages"),
                OutputType = (ImageOutputType)reader.GetByte("OutputTypeId"),
                ColorType = (ColorType)reader.GetByte("ColorTypeId"),
                OutputFormat = (ImageOutputFormat)reader.GetByte("OutputFormatId"),
                HorizontalResolution = reader.GetInt32("HorizontalResolution"),
                VerticalResolution = reader.GetInt32("VerticalResolution"),
                TimeOut = reader.GetInt32("TimeOut", 0),
                SessionStartTime = reader.GetDateTimeNullable("SessionStartTime"),
                LastUpdated = reader.GetDateTimeNullable("LastUpdated"),
                ErrorMessage = reader.GetString("ErrorMessage"),
                PixelFormat = (PixelFormat)reader.GetByte("PixelFormatId"),
                Passwords = reader.GetString("Passwords").Split(new[] { ListSeparator }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                ResizingType = (ResizingTypes)reader.GetByte("ResizingTypeId"),
                ResizingStartTime = reader.GetDateTimeNullable("ResizingStartTime"),
                TotalDocsToBeResized = reader.GetInt32("TotalDocsToBeResized"),
                ResizedDocuments = reader.GetInt32("ResizedDocuments"),
                ResizedPages = reader.GetInt32("ResizedPages"),
                PowerPointType = (PowerPointImagingType)reader.GetByte("PowerPointImagingTypeId")
            };
        }

        /// <summary>
        /// PageThroughput and TimeRemainingInSeconds are cast to FLOAT in the SQL so they can be
        /// read as doubles. TotalFailures is wrapped in ISNULL, so sessions without failures read
        /// as 0.
        /// </summary>
        private static ISessionStatus ParseStatusInfo(System.Data.Common.DbDataReader reader)
        {
            return new SessionStatus()
            {
                Id = reader.GetInt32("Id"),
                SessionName = reader.GetString("SessionName"),
                State = (ImagingSessionState)reader.GetByte("StateId"),
                TotalDocsToBeImaged = reader.GetInt32("TotalDocsToBeImaged"),
                ProcessedDocuments = reader.GetInt32("ProcessedDocuments"),
                ProcessedPages = reader.GetInt32("ProcessedPages"),
                Created = reader.GetDateTime("Created"),
                SessionStartTime = reader.GetDateTimeNullable("SessionStartTime"),
                Creator = reader.GetString("Creator"),
                Errors = reader.GetInt32("TotalFailures"),
                PageThroughput = reader.GetDouble("PageThroughput"),
                TimeRemainingInSeconds = reader.GetDouble("TimeRemainingInSeconds")
            };
        }

        /// <inheritdoc />
        public int GetSessionIdToFinalizeImaging()
        {
            // Finds an InProgress session that is not yet finalized and has no rows left in
            // ImagingQueueItems.
            return GetSessionIdToFinalize(new[] { ImagingSessionState.InProgress }, "ImagingQueueItems");
        }

        /// <inheritdoc />
        public int GetSessionIdToFinalizeResizing()
        {
            // Finds a ResizingInProgress session that is not yet finalized and has no rows left in
            // ResizingQueueItems.
            return GetSessionIdToFinalize(new[] { ImagingSessionState.ResizingInProgress }, "ResizingQueueItems");
        }

        /// <summary>
        /// Picks the lowest-Id session that has IsFinalized = 0, is in one of the given states, and
        /// has no rows in the named queue table.
        /// </summary>
        private int GetSessionIdToFinalize(IEnumerable<ImagingSessionState> statesToFinalize, string queueTableName)
        {
            // The states are joined as byte values and written into the IN list, like the other
            // state filters in this class.
            string stateValues = string.Join(",", statesToFinalize.Select(state => (byte)state));

            // The table name is concatenated into the text, and any ] in it is doubled so the name
            // stays inside its brackets. The NOLOCK hint reads the queue table without waiting on
            // locks held by writers.
            string sql = @"
SELECT TOP 1 COALESCE([Id], 0)
FROM [img].[ImagingSessions] session
WHERE [IsFinalized] = 0 AND [StateId] IN (" + stateValues + @")
AND NOT EXISTS (SELECT 1 FROM [img].[" + queueTableName?.Replace("]", "]]") + @"] q WITH(NOLOCK) WHERE session.[Id] = q.[ImagingSessionId])
ORDER BY [Id]
";
            return Qex.ReturnsScalar<int>()
                .WithText(sql)
                .Execute();
        }
    }
}
