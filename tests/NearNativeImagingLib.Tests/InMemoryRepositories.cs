using System;
using System.Collections.Generic;
using System.Linq;
using ImagingData;
using ImagingData.Status;
using ImagingRepository;
using NearNativeImagingContract;
using NearNativeImagingContract.DataObjects;
using NearNativeImagingContract.Status;

namespace NearNativeImagingLib.Tests
{
    // The repositories of 043 run SQL Server statements; these keep the same rows in memory and
    // follow those statements (which rows each one reads, locks, counts or deletes).
    internal sealed class Store
    {
        /// <summary>
        /// New holds the caller's session object as given. The counters start at zero, and
        /// IsFinalized starts false.
        /// </summary>
        internal sealed class SessionRow
        {
            public INewImagingSession New;
            public int Id;
            public ImagingSessionState State;
            public string ErrorMessage = string.Empty;
            public bool IsFinalized;
            public int TotalDocsToBeImaged, ProcessedDocuments, ProcessedPages, TotalDocsToBeResized, ResizedDocuments, ResizedPages;
        }

        internal sealed class ItemRow
        {
            public int Id, SessionId;
            public INewImagingItem New;
            public ImagingItemState ItemState;
            public ResizingItemState ResizingItemState;
            public int TotalPages;
            public string ErrorMessage = string.Empty;
        }

        internal sealed class QueueRow
        {
            public int Id, SessionId, ItemId, Attempts;
            public bool Locked;
            public string AgentUid = string.Empty, ErrorMessage = string.Empty;
        }

        public readonly Dictionary<int, SessionRow> Sessions = new();
        public readonly List<ItemRow> Items = new();
        public readonly List<QueueRow> ImagingQueue = new();
        public readonly List<QueueRow> ResizingQueue = new();
        public readonly Dictionary<Guid, List<string>> PagePaths = new();
        /// <summary>
        /// One counter hands out ids for sessions, items and both queues, so ids are unique across
        /// all of them and start at 1. Zero is never an id, which lets the lookups below return 0
        /// for "none".
        /// </summary>
        public int NextId = 1;

        /// <summary>
        /// The values are read at call time, so counter or state changes made after the call don't
        /// show in the returned object.
        /// </summary>
        public IImagingSession ToSession(SessionRow r)
        {
            var n = r.New;
            return new ImagingSession
            {
                Id = r.Id, SessionName = n.SessionName, Creator = n.Creator, OutputLocation = n.OutputLocation, CaseIdentifier = n.CaseIdentifier,
                State = r.State, ErrorMessage = r.ErrorMessage, ColorType = n.ColorType, OutputFormat = n.OutputFormat, OutputType = n.OutputType,
                PixelFormat = n.PixelFormat, HorizontalResolution = n.HorizontalResolution, VerticalResolution = n.VerticalResolution,
                ResizingType = n.ResizingType, PowerPointType = n.PowerPointType, Passwords = n.Passwords,
                TotalDocsToBeImaged = r.TotalDocsToBeImaged, ProcessedDocuments = r.ProcessedDocuments, ProcessedPages = r.ProcessedPages,
                TotalDocsToBeResized = r.TotalDocsToBeResized, ResizedDocuments = r.ResizedDocuments, ResizedPages = r.ResizedPages
            };
        }
    }

    internal sealed class SessionRepository : IImagingSessionRepository
    {
        private readonly Store S;
        public SessionRepository(Store s) { S = s; }

        public int AddImagingSession(INewImagingSession s)
        {
            var id = S.NextId++;
            S.Sessions[id] = new Store.SessionRow { Id = id, New = s, State = ImagingSessionState.Created };
            return id;
        }

        /// <summary>
        /// A null state or message leaves that field unchanged, but IsFinalized is always written,
        /// so passing false reopens a session. An unknown id throws KeyNotFoundException.
        /// </summary>
        public void FinalizeSession(int sessionId, ImagingSessionState? state = null, string message = null, bool isFinalized = true)
        {
            var r = S.Sessions[sessionId];
            r.IsFinalized = isFinalized;
            if (state.HasValue) r.State = state.Value;
            if (message != null) r.ErrorMessage = message;
        }

        public IImagingSession GetImagingSessionById(int sessionId) => S.Sessions.TryGetValue(sessionId, out var r) ? S.ToSession(r) : null;
        /// <summary>
        /// Returns the lowest matching id, or 0 when none match. For example, pending sessions 4
        /// and 2 give 2.
        /// </summary>
        public int GetPendingImagingSessionId() => S.Sessions.Values.Where(r => r.State == ImagingSessionState.Pending).Select(r => r.Id).DefaultIfEmpty().Min();
        public int GetPendingResizingSessionId() => S.Sessions.Values.Where(r => r.State == ImagingSessionState.ResizingPending).Select(r => r.Id).DefaultIfEmpty().Min();
        public int GetSessionIdToFinalizeImaging() => ToFinalize(ImagingSessionState.InProgress, S.ImagingQueue);
        public int GetSessionIdToFinalizeResizing() => ToFinalize(ImagingSessionState.ResizingInProgress, S.ResizingQueue);

        /// <summary>
        /// A session qualifies only if it is not finalized, is in the given state, and has no rows
        /// left in that queue, locked or not. Returns 0 when none qualify.
        /// </summary>
        private int ToFinalize(ImagingSessionState state, List<Store.QueueRow> queue) =>
            S.Sessions.Values.Where(r => !r.IsFinalized && r.State == state && queue.All(q => q.SessionId != r.Id)).Select(r => r.Id).DefaultIfEmpty().Min();

        public IEnumerable<IImagingSession> GetSessions(IEnumerable<ImagingSessionState> states) =>
            S.Sessions.Values.Where(r => states.Contains(r.State)).Select(S.ToSession).ToList();

        public ImagingSessionState GetSessionState(int sessionId) => S.Sessions[sessionId].State;

        /// <summary>
        /// A sessionId of 0 means every session. Errors counts only items in the Fail state.
        /// </summary>
        public IEnumerable<ISessionStatus> GetSessionStatus(IEnumerable<ImagingSessionState> states, int sessionId) =>
            S.Sessions.Values.Where(r => states.Contains(r.State) && (sessionId == 0 || r.Id == sessionId))
                .Select(r => (ISessionStatus)new SessionStatus
                {
                    Id = r.Id, SessionName = r.New.SessionName, State = r.State, TotalDocsToBeImaged = r.TotalDocsToBeImaged,
                    ProcessedDocuments = r.ProcessedDocuments, ProcessedPages = r.ProcessedPages, Creator = r.New.Creator,
                    Errors = S.Items.Count(i => i.SessionId == r.Id && i.ItemState == ImagingItemState.Fail)
                }).ToList();

        /// <summary>
        /// The total counts every item of the session, whatever its state.
        /// </summary>
        public void SetImagingSessionPending(int sessionId)
        {
            var r = S.Sessions[sessionId];
            r.State = ImagingSessionState.Pending;
            r.TotalDocsToBeImaged = S.Items.Count(i => i.SessionId == sessionId);
        }

        public void SetResizingSessionPending(int sessionId)
        {
            var r = S.Sessions[sessionId];
            r.State = ImagingSessionState.ResizingPending;
            r.TotalDocsToBeResized = S.Items.Count(i => i.SessionId == sessionId);
        }

        public void UpdateErrorMessage(int sessionId, ImagingSessionState newState, string message)
        {
            S.Sessions[sessionId].State = newState;
            S.Sessions[sessionId].ErrorMessage = message ?? string.Empty;
        }

        public void UpdateImagingSessionState(int sessionId, ImagingSessionState state) => S.Sessions[sessionId].State = state;

        /// <summary>
        /// The arguments are added to the stored counts rather than replacing them: 3 and then 2
        /// give 5.
        /// </summary>
        public void UpdateProcessedDocuments(int sessionId, int processedDocs, int processedPages)
        {
            S.Sessions[sessionId].ProcessedDocuments += processedDocs;
            S.Sessions[sessionId].ProcessedPages += processedPages;
        }

        public void UpdateResizedDocuments(int sessionId, int resizedDocs, int resizedPages)
        {
            S.Sessions[sessionId].ResizedDocuments += resizedDocs;
            S.Sessions[sessionId].ResizedPages += resizedPages;
        }
    }

    internal sealed class ItemRepository : IImagingItemRepository
    {
        private readonly Store S;
        public ItemRepository(Store s) { S = s; }

        /// <summary>
        /// Session ids are not checked. Each item gets the next shared id, and both of its states
        /// start at 0. The input count is returned.
        /// </summary>
        public int AddImagingItems(ICollection<INewImagingItem> imagingItems)
        {
            foreach (var i in imagingItems)
                S.Items.Add(new Store.ItemRow { Id = S.NextId++, SessionId = i.ImagingSessionId, New = i });
            return imagingItems.Count;
        }

        /// <summary>
        /// A state value of 0, which every new row starts with, counts as pending.
        /// </summary>
        public bool AnyPendingImagingItems(int sessionId) => S.Items.Any(i => i.SessionId == sessionId && i.ItemState == 0);
        public bool AnyPendingResizingItems(int sessionId) => S.Items.Any(i => i.SessionId == sessionId && i.ResizingItemState == 0);
        /// <summary>
        /// An unknown document gets a new empty list. A known one gets the stored list itself, so
        /// changes to it show up in the store.
        /// </summary>
        public ICollection<string> GetImagePaths(Guid documentIdentifier) => S.PagePaths.TryGetValue(documentIdentifier, out var p) ? p : new List<string>();

        // Like the LEFT JOIN from the state table: every state has an entry, zero counts included.
        public IDictionary<ImagingItemState, int> GetItemCountByImagingState(int sessionId) =>
            Enum.GetValues(typeof(ImagingItemState)).Cast<ImagingItemState>().ToDictionary(s => s, s => S.Items.Count(i => i.SessionId == sessionId && i.ItemState == s));

        public IDictionary<ResizingItemState, int> GetItemCountByResizingState(int sessionId) =>
            Enum.GetValues(typeof(ResizingItemState)).Cast<ResizingItemState>().ToDictionary(s => s, s => S.Items.Count(i => i.SessionId == sessionId && i.ResizingItemState == s));

        /// <summary>
        /// Single throws if no item has the id. Null error text is stored as empty. The resizing
        /// state is left untouched.
        /// </summary>
        public void UpdateImagingResults(ICollection<IImagingItem> items)
        {
            foreach (var u in items)
            {
                var r = S.Items.Single(i => i.Id == u.Id);
                r.ItemState = u.ItemState;
                r.TotalPages = u.TotalPages;
                r.ErrorMessage = u.ErrorMessage ?? string.Empty;
            }
        }

        /// <summary>
        /// This writes the same ErrorMessage field as imaging, so it replaces any imaging error
        /// text. ItemState and TotalPages are kept.
        /// </summary>
        public void UpdateResizingResults(ICollection<IImagingItem> items)
        {
            foreach (var u in items)
            {
                var r = S.Items.Single(i => i.Id == u.Id);
                r.ResizingItemState = u.ResizingItemState;
                r.ErrorMessage = u.ErrorMessage ?? string.Empty;
            }
        }
    }

    /// <summary>
    /// Both queues share this logic. Subclasses decide which items are enqueued and which session
    /// and item fields a batch row carries.
    /// </summary>
    internal abstract class QueueRepository
    {
        protected readonly Store S;
        private readonly List<Store.QueueRow> Rows;
        protected QueueRepository(Store s, List<Store.QueueRow> rows) { S = s; Rows = rows; }

        protected abstract bool ToEnqueue(Store.ItemRow item);
        protected abstract ProductionImagingQueueItem Join(Store.QueueRow q, Store.SessionRow s, Store.ItemRow i);

        /// <summary>
        /// Locked rows count as queued too.
        /// </summary>
        public bool AnyInQueue() => Rows.Count > 0;
        public void Dequeue(int id) => Rows.RemoveAll(q => q.Id == id);
        /// <summary>
        /// Locked rows stay, so an agent that holds them keeps them.
        /// </summary>
        public void DequeueAllBySessionId(int sessionId) => Rows.RemoveAll(q => !q.Locked && q.SessionId == sessionId);
        public void DequeueLocked(ICollection<ProductionImagingQueueItem> items)
        {
            // A null collection does nothing. Only rows that are still locked are removed.
            if (items == null) return;
            Rows.RemoveAll(q => q.Locked && items.Any(i => i.Id == q.Id));
        }

        /// <summary>
        /// A second call for the same session adds a second row for each qualifying item; nothing
        /// here looks for existing rows.
        /// </summary>
        public int Enqueue(int sessionId)
        {
            var toAdd = S.Items.Where(i => i.SessionId == sessionId && ToEnqueue(i)).ToList();
            foreach (var i in toAdd)
                Rows.Add(new Store.QueueRow { Id = S.NextId++, SessionId = sessionId, ItemId = i.Id });
            return toAdd.Count;
        }

        /// <summary>
        /// Takes the unlocked rows of the session with the lowest queue ids, locks them to the
        /// agent and counts an attempt on each. A batch size of 0 gives an empty batch. The
        /// returned rows are ordered by item id, not by queue id.
        /// </summary>
        public ICollection<ProductionImagingQueueItem> GetBatch(int sessionId, int batchSize, string agentUid)
        {
            var batch = Rows.Where(q => !q.Locked && q.SessionId == sessionId).OrderBy(q => q.Id).Take(batchSize).ToList();
            foreach (var q in batch)
            {
                q.Locked = true;
                q.AgentUid = agentUid;
                q.Attempts++;
            }
            return batch.Select(q => Join(q, S.Sessions[q.SessionId], S.Items.Single(i => i.Id == q.ItemId))).OrderBy(i => i.ImagingItemId).ToList();
        }

        /// <summary>
        /// Picks the session of the first unlocked, unassigned row in insertion order, or 0 when
        /// there is none.
        /// </summary>
        public int GetSessionIdToProcess() => Rows.Where(q => !q.Locked && q.AgentUid == string.Empty).Select(q => q.SessionId).FirstOrDefault();

        /// <summary>
        /// The row is unlocked for a retry but keeps its attempt count, which grows with every
        /// batch that takes it.
        /// </summary>
        public void LogFailedAttempt(int id, string message)
        {
            var q = Rows.Single(r => r.Id == id);
            q.ErrorMessage = message ?? string.Empty;
            q.Locked = false;
            q.AgentUid = string.Empty;
        }

        /// <summary>
        /// Unlike a failed attempt, a reset also sets Attempts back to zero.
        /// </summary>
        public void Reset(ICollection<ProductionImagingQueueItem> items)
        {
            foreach (var q in Rows.Where(r => items.Any(i => i.Id == r.Id)))
            {
                q.Locked = false;
                q.AgentUid = string.Empty;
                q.Attempts = 0;
            }
        }

        /// <summary>
        /// Locked rows whose agent is not in the running list are released, and their attempt
        /// counts are kept. An empty list releases every locked row.
        /// </summary>
        public int ValidateQueue(IEnumerable<string> runningAgents)
        {
            var orphans = Rows.Where(q => q.Locked && !runningAgents.Contains(q.AgentUid)).ToList();
            foreach (var q in orphans)
            {
                q.Locked = false;
                q.AgentUid = string.Empty;
            }
            return orphans.Count;
        }
    }

    internal sealed class ImagingQueueRepository : QueueRepository, IImagingQueueItemRepository
    {
        public ImagingQueueRepository(Store s) : base(s, s.ImagingQueue) { }
        protected override bool ToEnqueue(Store.ItemRow item) => item.ItemState == 0;
        /// <summary>
        /// A session with no passwords gets an empty list, never null.
        /// </summary>
        protected override ProductionImagingQueueItem Join(Store.QueueRow q, Store.SessionRow s, Store.ItemRow i) => new ProductionImagingQueueItem
        {
            Id = q.Id, ImagingSessionId = q.SessionId, ImagingItemId = q.ItemId, Locked = q.Locked, AgentUid = q.AgentUid, Attempts = q.Attempts,
            ErrorMessage = q.ErrorMessage, SessionName = s.New.SessionName, Creator = s.New.Creator, OutputLocation = s.New.OutputLocation, State = s.State,
            OutputType = s.New.OutputType, ColorType = s.New.ColorType, OutputFormat = s.New.OutputFormat, HorizontalResolution = s.New.HorizontalResolution,
            VerticalResolution = s.New.VerticalResolution, PixelFormat = s.New.PixelFormat, Passwords = s.New.Passwords ?? new List<string>(),
            DocumentIdentifier = i.New.DocumentIdentifier, ProducedImageFileName = i.New.ProducedImageFileName, SourceFile = i.New.SourceFile,
            SourceFileTypeId = i.New.SourceFileTypeId, TimeZoneId = i.New.TimeZoneId, PowerPointType = s.New.PowerPointType
        };
    }

    internal sealed class ResizingQueueRepository : QueueRepository, IResizingQueueItemRepository
    {
        public ResizingQueueRepository(Store s) : base(s, s.ResizingQueue) { }
        /// <summary>
        /// Items that have just finished imaging still hold resizing state 0, so all of them are
        /// queued.
        /// </summary>
        protected override bool ToEnqueue(Store.ItemRow item) => item.ResizingItemState == 0;
        protected override ProductionImagingQueueItem Join(Store.QueueRow q, Store.SessionRow s, Store.ItemRow i) => new ProductionImagingQueueItem
        {
            Id = q.Id, ImagingSessionId = q.SessionId, ImagingItemId = q.ItemId, Locked = q.Locked, AgentUid = q.AgentUid, Attempts = q.Attempts,
            ErrorMessage = q.ErrorMessage, SessionName = s.New.SessionName, Creator = s.New.Creator, OutputLocation = s.New.OutputLocation, State = s.State,
            ResizingState = i.ResizingItemState, ResizingType = s.New.ResizingType, DocumentIdentifier = i.New.DocumentIdentifier, SourceFile = i.New.SourceFile
        };
    }
}
