using System;
using VELMELIA.Logging;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Util;
using VELMELIA.GenUtils.Windows;
using ImagingData;
using ImagingRepository;
using NearNativeImagingContract;
using NearNativeImagingContract.DataObjects;
using NearNativeImagingContract.Processing;
using NearNativeImagingContract.Status;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace NearNativeImagingLib.Models
{
    /// <summary>
    /// The image session model
    /// </summary>
    internal sealed class ImagingSessionModel : IImagingSessionModel
    {
        private readonly IImagingItemRepository ItemRepository;
        private readonly IImagingQueueItemRepository QueueRepository;
        private readonly IResizingQueueItemRepository ResizingQueueRepository;
        private readonly IImagingSessionRepository SessionRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImagingSessionModel" /> class.
        /// </summary>
        /// <param name="sessionRepository">The session repository.</param>
        /// <param name="queueRepository">The queue repository.</param>
        /// <param name="itemRepository">The item repository.</param>
        /// <param name="resizingQueueRepository">The resizing queue repository.</param>
        public ImagingSessionModel(IImagingSessionRepository sessionRepository, IImagingQueueItemRepository queueRepository,
            IImagingItemRepository itemRepository, IResizingQueueItemRepository resizingQueueRepository)
        {
            SessionRepository = sessionRepository;
            QueueRepository = queueRepository;
            ItemRepository = itemRepository;
            ResizingQueueRepository = resizingQueueRepository;
        }

        #region Public Methods and Operators

        /// <summary>
        /// Adds the session.
        /// </summary>
        /// <param name="imagingSession">The imaging session.</param>
        /// <returns>The new session id</returns>
        /// <exception cref="NearNativeImagingException"></exception>
        public int AddImagingSession(INewImagingSession imagingSession)
        {
            if (string.IsNullOrWhiteSpace(imagingSession.SessionName))
            {
                throw new NearNativeImagingException("Session Name cannot be null or empty");
            }

            if (string.IsNullOrWhiteSpace(imagingSession.Creator))
            {
                throw new NearNativeImagingException("Session Creator cannot be null or empty");
            }

            if (string.IsNullOrWhiteSpace(imagingSession.CaseIdentifier))
            {
                throw new NearNativeImagingException("Case Identifier cannot be null or empty");
            }

            return SessionRepository.AddImagingSession(imagingSession);
        }

        /// <summary>
        /// Cancels an active session
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <exception cref="NearNativeImagingException"></exception>
        public void CancelSession(int sessionId)
        {
            ImagingSessionState state = SessionRepository.GetSessionState(sessionId);
            // The range checks rely on the declared order of ImagingSessionState: Created through
            // InProgress is the imaging phase, ResizingCreated through ResizingInProgress is the resizing
            // phase. Reordering the enum members changes which sessions can be cancelled.
            bool imagingActive = state >= ImagingSessionState.Created && state <= ImagingSessionState.InProgress;
            bool resizingActive = state >= ImagingSessionState.ResizingCreated && state <= ImagingSessionState.ResizingInProgress;
            if (!imagingActive && !resizingActive)
            {
                throw new NearNativeImagingException("Session cannot be canceled in its current state. Id: " + sessionId + ", state: " + state);
            }

            // A state can fall in only one of the two ranges, so imaging takes priority only if
            // the ranges are ever made to overlap.
            if (imagingActive)
            {
                CancelImagingSession(sessionId);
            }
            else
            {
                CancelResizingSession(sessionId);
            }
        }

        /// <summary>
        /// Deletes the session.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <exception cref="NearNativeImagingException"></exception>
        public void DeleteSession(int sessionId)
        {
            ImagingSessionState state = SessionRepository.GetSessionState(sessionId);
            // Same phase ranges as CancelSession; a session outside both ranges, such as a
            // completed or failed one, cannot be deleted here.
            bool imagingActive = state >= ImagingSessionState.Created && state <= ImagingSessionState.InProgress;
            bool resizingActive = state >= ImagingSessionState.ResizingCreated && state <= ImagingSessionState.ResizingInProgress;
            if (!imagingActive && !resizingActive)
            {
                throw new NearNativeImagingException("Session cannot be deleted in its current state. Id: " + sessionId + ", state: " + state);
            }

            if (imagingActive)
            {
                DeleteImagingSession(sessionId);
            }
            else
            {
                DeleteResizingSession(sessionId);
            }
        }

        /// <summary>
        /// Fails a session
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="error">The error.</param>
        public void FailImagingSession(int sessionId, string error)
        {
            // The queue rows are removed before the state changes, so no agent picks up more work
            // for a session that is already marked failed.
            QueueRepository.DequeueAllBySessionId(sessionId);
            UpdateErrorMessage(sessionId, ImagingSessionState.Failed, error);
        }

        /// <summary>
        /// Fails a session
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="error">The error.</param>
        public void FailResizingSession(int sessionId, string error)
        {
            // Resizing counterpart of FailImagingSession; only the resizing queue is cleared and
            // the imaging queue is left alone.
            ResizingQueueRepository.DequeueAllBySessionId(sessionId);
            UpdateErrorMessage(sessionId, ImagingSessionState.ResizingFailed, error);
        }

        /// <summary>
        /// Finalizes the session completion by examining imaging items and updating the session state.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <exception cref="NearNativeImagingException">Thrown when there is a severe error durring finalization</exception>
        public void FinalizeImagingSession(int sessionId)
        {
            ImagingSessionState? newState = null;
            string message = null;
            bool hasResizing = false;
            IImagingSession imagingSession = null;
            try
            {
                imagingSession = SessionRepository.GetImagingSessionById(sessionId);
                if (imagingSession == null)
                {
                    return;
                }
                // When resizing is requested, a successful or partly successful imaging pass ends
                // in ResizingCreated rather than a final state, so that StartResizing accepts it.
                hasResizing = imagingSession.ResizingType != ResizingTypes.None;

                // Outside InProgress, newState and message stay null, and FinalizeSession is still
                // called with them.
                if (imagingSession.State == ImagingSessionState.InProgress)
                {
                    // Take a look at the imaging items to determine the
                    // outcome of the session to set the state appropriately.
                    var itemCounts = ItemRepository.GetItemCountByImagingState(sessionId);
                    int total = itemCounts.Select(pair => pair.Value).Sum();
                    // The indexer throws if the repository leaves out the Fail key; the catch
                    // below then marks the session CompletedWithErrors and rethrows.
                    int errors = itemCounts[ImagingItemState.Fail];
                    if (errors == 0)
                    {
                        // all good :-)
                        newState = hasResizing ? ImagingSessionState.ResizingCreated : ImagingSessionState.Completed;
                    }
                    else if (errors == total)
                    {
                        newState = ImagingSessionState.Failed;
                        message = $"All {total} items had errors.";

                    }
                    else
                    {
                        // partially successful
                        newState = hasResizing ? ImagingSessionState.ResizingCreated : ImagingSessionState.CompletedWithErrors;
                        message = $"{total} total items completed with {errors} errors.";
                    }
                }
                // The last argument is false only when resizing follows, because the session is
                // not finished yet. StartResizing runs after this call because it requires the
                // stored state to already be ResizingCreated.
                SessionRepository.FinalizeSession(sessionId, newState, message, !hasResizing);
                if (hasResizing)
                {
                    // This throws when the session did not reach ResizingCreated, for example
                    // after Failed, or when there are no pending resizing items. The catch
                    // then finalizes the session again and wraps the error.
                    StartResizing(sessionId);
                }
            }
            catch (Exception ex)
            {
                const string eMessage = "Failed to finalize session Id: ";
                string sessiomErrorMessage = eMessage + sessionId + " Error: " + ex.ToLogMessage();
                Log.Error(sessiomErrorMessage);
                // Only a session read as InProgress and not already found Failed is downgraded;
                // otherwise the state and message are passed on unchanged.
                if (imagingSession != null && imagingSession.State == ImagingSessionState.InProgress && newState != ImagingSessionState.Failed)
                {
                    newState = ImagingSessionState.CompletedWithErrors;
                    message = sessiomErrorMessage;
                }

                // The session is finalized with the last argument true even on failure, so it is
                // not left half finalized.
                SessionRepository.FinalizeSession(sessionId, newState, message, true);
                throw new NearNativeImagingException(eMessage + sessionId, ex);
            }
        }

        /// <summary>
        /// Finalizes the session completion by examining resizing items and updating the session state.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <exception cref="NearNativeImagingException">Thrown when there is a severe error durring finalization</exception>
        public void FinalizeResizingSession(int sessionId)
        {
            ImagingSessionState? newState = null;
            string message = null;
            IImagingSession imagingSession = null;
            try
            {
                imagingSession = SessionRepository.GetImagingSessionById(sessionId);
                if (imagingSession == null)
                {
                    return;
                }
                
                if (imagingSession.State == ImagingSessionState.ResizingInProgress)
                {
                    // Take a look at the resizing items to determine the
                    // outcome of the session to set the state appropriately.
                    var itemCounts = ItemRepository.GetItemCountByResizingState(sessionId);
                    // True when imaging left failed items; the counts hold every state, zeros
                    // included.
                    bool imagingFinilizedWithErrors = ItemRepository.GetItemCountByImagingState(sessionId)
                        .Any(s => s.Key == ImagingItemState.Fail && s.Value > 0);
                    int total = itemCounts.Select(pair => pair.Value).Sum();
                    // Like the imaging path, a missing Fail key throws and falls into the
                    // catch.
                    int errors = itemCounts[ResizingItemState.Fail];
                    if (errors > 0 || imagingFinilizedWithErrors)
                    {
                        newState = ImagingSessionState.ResizingCompletedWithErrors;
                        // The message is set only for resizing errors; errors carried over from
                        // imaging leave the message that is already stored.
                        if (errors > 0)
                        {
                            message = total + " total items completed with " + errors + " errors";
                        }
                    }
                    else
                    {
                        // all resized
                        newState = ImagingSessionState.ResizingCompleted;
                    }
                }
                SessionRepository.FinalizeSession(sessionId, newState, message, true);
            }
            catch (Exception ex)
            {
                const string eMessage = "Failed to finalize session Id: ";
                string sessiomErrorMessage = eMessage + sessionId + " Error: " + ex.ToLogMessage();
                Log.Error(sessiomErrorMessage);
                // Only a session read as ResizingInProgress gets an error state from the exception; any
                // other state is finalized with nulls.
                if (imagingSession != null && imagingSession.State == ImagingSessionState.ResizingInProgress)
                {
                    newState = ImagingSessionState.ResizingCompletedWithErrors;
                    message = sessiomErrorMessage;
                }

                SessionRepository.FinalizeSession(sessionId, newState, message, true);
                throw new NearNativeImagingException(eMessage + sessionId, ex);
            }
        }

        /// <summary>
        /// Gets the session by id.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <returns>the session or null if not found.</returns>
        public IImagingSession GetImagingSessionById(int sessionId)
        {
            return SessionRepository.GetImagingSessionById(sessionId);
        }

        /// <summary>
        /// Gets the session identifier to finalize.
        /// </summary>
        /// <returns></returns>
        public int GetSessionIdToFinalizeImaging()
        {
            return SessionRepository.GetSessionIdToFinalizeImaging();
        }

        /// <summary>
        /// Gets the session identifier to finalize.
        /// </summary>
        /// <returns></returns>
        public int GetSessionIdToFinalizeResizing()
        {
            return SessionRepository.GetSessionIdToFinalizeResizing();
        }

        /// <summary>
        /// Gets the session identifier to prepare.
        /// </summary>
        /// <returns></returns>
        public int GetSessionIdToPrepareImaging()
        {
            return SessionRepository.GetPendingImagingSessionId();
        }

        /// <summary>
        /// Gets the session identifier to prepare.
        /// </summary>
        /// <returns></returns>
        public int GetSessionIdToPrepareResizing()
        {
            return SessionRepository.GetPendingResizingSessionId();
        }

        /// <summary>
        /// Gets the session identifier to process.
        /// </summary>
        /// <returns></returns>
        public int GetSessionIdToProcessImaging()
        {
            return QueueRepository.GetSessionIdToProcess();
        }

        /// <summary>
        /// Gets the session identifier to process.
        /// </summary>
        /// <returns></returns>
        public int GetSessionIdToProcessResizing()
        {
            return ResizingQueueRepository.GetSessionIdToProcess();
        }

        /// <summary>
        /// Gets the sessions by state.
        /// </summary>
        /// <param name="states">The states.</param>
        /// <returns>if any are found otherwise null</returns>
        public IEnumerable<IImagingSession> GetSessions(IEnumerable<ImagingSessionState> states)
        {
            return SessionRepository.GetSessions(states);
        }

        /// <summary>
        /// Gets the active sessions by session id.
        /// </summary>
        /// <param name="states">The states.</param>
        /// <param name="sessionId">The session id.</param>
        /// <returns>if any are found otherwise null</returns>
        public IEnumerable<ISessionStatus> GetSessionStatus(IEnumerable<ImagingSessionState> states, int sessionId)
        {
            return SessionRepository.GetSessionStatus(states, sessionId);
        }

        /// <summary>
        /// Starts the image session by updating the database to the started state.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <exception cref="NearNativeImagingException">If a session could not be started due to it's state.</exception>
        public void StartImaging(int sessionId)
        {
            IImagingSession session = GetImagingSessionById(sessionId);
            if (session == null)
            {
                throw new NearNativeImagingException("Invalid session Id: " + sessionId);
            }
            if (session.State != ImagingSessionState.Created)
            {
                throw new NearNativeImagingException("Session already started. Id: " + sessionId + ", state: " + session.State);
            }
            // A session with no pending items is rejected here, so the queue is never prepared
            // empty.
            if (!ItemRepository.AnyPendingImagingItems(sessionId))
            {
                throw new NearNativeImagingException("Session does not have any pending items to image. Id: " + sessionId + ", state: " + session.State);
            }
            SessionRepository.SetImagingSessionPending(sessionId);
        }

        /// <summary>
        /// Starts the image session by updating the database to the started state.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <exception cref="NearNativeImagingException">If a session could not be started due to it's state.</exception>
        public void StartResizing(int sessionId)
        {
            IImagingSession session = GetImagingSessionById(sessionId);
            if (session == null)
            {
                throw new NearNativeImagingException("Invalid session Id: " + sessionId);
            }
            // ResizingCreated is required; any other state, including states that were never
            // started, is reported as "already started".
            if (session.State != ImagingSessionState.ResizingCreated)
            {
                throw new NearNativeImagingException("Session already started. Id: " + sessionId + ", state: " + session.State);
            }
            if (!ItemRepository.AnyPendingResizingItems(sessionId))
            {
                throw new NearNativeImagingException("Session does not have any pending items to resize. Id: " + sessionId + ", state: " + session.State);
            }
            SessionRepository.SetResizingSessionPending(sessionId);
        }

        /// <summary>
        /// Updates the error message
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="newState">The new state.</param>
        /// <param name="message">The message.</param>
        public void UpdateErrorMessage(int sessionId, ImagingSessionState newState, string message)
        {
            SessionRepository.UpdateErrorMessage(sessionId, newState, message);
        }

        /// <summary>
        /// Updates the image session state.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="state">The new state.</param>
        public void UpdateImagingSessionState(int sessionId, ImagingSessionState state)
        {
            SessionRepository.UpdateImagingSessionState(sessionId, state);
        }

        /// <summary>
        /// Processes an imaging session by pulling batches off of the ProductionImagingQueue, getting the ImagingItem (Update the ImagingItem 
        /// table with state, tiffpages, error message, start time) ProduceImageAsync, UpdateResults on the ImagingItem, remove the
        /// ProductionImagingQueueItem  from the ProductionImagingQueue. Once all of these ProductionImagingQueueItems are completed, go back and
        /// pull another batch. Once there are no more ProductionImagingQueueItems, remove the ProductionImagingQueueItems in the queue.
        /// </summary>
        /// <param name="config">The configuration.</param>
        /// <exception cref="NearNativeImagingException">If the session can not finish</exception>
        public void ProcessImagingSession(INearNativeProcessingConfig config)
        {
            bool suspendToken = false;
            var batchTimer = new Stopwatch();
            var completedDocumentCount = 0;
            var completedPageCount = 0;
            ICollection<ProductionImagingQueueItem> batch = null;
            IBackgroundMessageProcessor<IReadOnlyCollection<IImagingItem>> batchProcessor = null;

            try
            {
                batchTimer.Start();
                // GetBatch takes the agent id, so that several agents can claim separate batches
                // of the same session; an empty result means another agent took the work.
                batch = QueueRepository.GetBatch(config.ImagingSessionId, config.BatchSize, config.AgentUid);

                if (batch.IsNullOrEmpty())
                {
                    Log.Info("Nothing to do, work may have been claimed by another agent.");
                    return;
                }

                var imagingProvider = new ImagingProvider();

                // Initialize the callback consumer
                if (config.ImagingBatchCompleted != null)
                {
                    // Batch results go to a background consumer, so that slow callbacks do not
                    // hold up imaging; the finally block drains it.
                    batchProcessor = new BackgroundMessageProcessor<IReadOnlyCollection<IImagingItem>>(config.ImagingBatchCompleted, Log.Error);
                }

                // Loop until there are no more queue items or we get an error.
                using (var cancellationTokenSource = new CancellationTokenSource())
                {
                    // This stopwatch spans every item and batch. It limits session state checks to
                    // about one every 5 seconds, even when each task finishes quickly.
                    Stopwatch sw = Stopwatch.StartNew();
                    while (batch.Count > 0)
                    {
                        var completed = new List<IImagingItem>();
                        foreach (var queueItem in batch)
                        {
                            try
                            {
                                config.ImagingItemStarted?.Invoke(queueItem);

                                IImagingItem newResult;

                                // Attempts greater than MaxAttempts are marked Error without
                                // imaging. For example, with MaxAttempts 3 an item is still imaged
                                // on its third attempt.
                                if (queueItem.Attempts > config.MaxAttempts)
                                {
                                    newResult = TooManyImagingAttempts(config.MaxAttempts, queueItem);
                                }
                                else
                                {
                                    Task<IImagingItem> task = imagingProvider.ProduceImageAsync(queueItem, cancellationTokenSource.Token);
                                    // The loop waits while the task runs, and it also runs again
                                    // whenever 5 seconds have passed since the last state check,
                                    // even if the task has finished. That way cancellation is
                                    // still polled during long runs of fast items.
                                    while (!task.Wait(5000) || sw.ElapsedMilliseconds >= 5000)
                                    {
                                        // Once this run has cancelled, the loop stops waiting;
                                        // suspendToken is already set, so the result is thrown
                                        // away.
                                        if (cancellationTokenSource.IsCancellationRequested)
                                        {
                                            // Return after the cancellation token has been canceled and all queue row locks
                                            // are released after the current batch is exhausted.
                                            break;
                                        }
                                        sw.Restart();
                                        // Check to see if the session state has been set to a failed, cancelled or deleted state
                                        // if so exit.
                                        ImagingSessionState state = SessionRepository.GetSessionState(config.ImagingSessionId);
                                        if (state == ImagingSessionState.Failed || state == ImagingSessionState.Canceled
                                            || state == ImagingSessionState.Deleted)
                                        {
                                            Log.Info($"Exiting - the imaging session state has been set to [{state}]");
                                            suspendToken = true;
                                            // The whole session's queue is removed, because the
                                            // session was ended from outside; nothing is reset for
                                            // retry.
                                            QueueRepository.DequeueAllBySessionId(config.ImagingSessionId);
                                            cancellationTokenSource.Cancel();
                                            // Goes back to the loop condition, where the
                                            // IsCancellationRequested check breaks out.
                                            continue;
                                        }
                                        // if the task didn't update the session within 5s, check to see if the application is shutting down
                                        // or the session is being paused.
                                        if (config.CancellationToken.IsCancellationRequested)
                                        {
                                            Log.Info("Exiting - processing has been canceled or suspended");
                                            suspendToken = true;
                                            // resetting all items that have not been committed and marked complete.
                                            IEnumerable<int> completedItemIds = completed.Select(ii => ii.Id);
                                            // Only items not already completed in this batch are
                                            // reset, so finished work is not imaged again when
                                            // processing resumes.
                                            List<ProductionImagingQueueItem> reseteables = batch.Where(qItem => !completedItemIds.Contains(qItem.ImagingItemId)).ToList();
                                            QueueRepository.Reset(reseteables);
                                            cancellationTokenSource.Cancel();
                                        }
                                    }
                                    // the task is complete so just continue processing
                                    newResult = suspendToken ? null : task.Result;
                                }
                                if (suspendToken)
                                {
                                    // This leaves the batch with the items completed so far; they
                                    // are still saved below before the method returns.
                                    break;
                                }
                                completed.Add(newResult);
                                config.ImagingItemCompleted?.Invoke(newResult);
                            }
                            catch (Exception e)
                            {
                                // One failing document does not stop the batch. The failure is
                                // counted against that queue item's Attempts, and it stays locked
                                // until the batch is dequeued.
                                Log.Error("Failed to process document. " + queueItem + Environment.NewLine + e.ToLogMessage());
                                QueueRepository.LogFailedAttempt(queueItem.Id, e.ToLogMessage());
                            }
                        }
                        // Results are saved and session counters updated once per batch, so a
                        // crash in the middle of a batch loses at most that batch's results.
                        ItemRepository.UpdateImagingResults(completed);
                        batchProcessor?.AddMessage(completed);

                        var sessionCompletedPageCount = completed.Sum(item => item.TotalPages);
                        SessionRepository.UpdateProcessedDocuments(config.ImagingSessionId, completed.Count, sessionCompletedPageCount);
                        completedDocumentCount += completed.Count;
                        completedPageCount += sessionCompletedPageCount;
                        Log.Info($"Batch imaged. Completed documents: {completedDocumentCount}, completed pages: {completedPageCount}");

                        if (suspendToken)
                        {
                            return;
                        }
                        // The next batch is claimed before the current one is dequeued. If it is
                        // empty, the method returns and the finally block dequeues the current
                        // batch.
                        var nextBatch = QueueRepository.GetBatch(config.ImagingSessionId, config.BatchSize, config.AgentUid);
                        if (nextBatch.Count == 0)
                        {
                            return;
                        }
                        // The current batch's locked rows are removed only after its results are
                        // saved, which keeps completed items from being handed out again.
                        QueueRepository.DequeueLocked(batch);
                        batch = nextBatch;
                    }
                }
            }
            catch (Exception e)
            {
                const string eMessage = "Failed to process imaging session Id: ";
                string sessiomErrorMessage = eMessage + config.ImagingSessionId + " Error: " + e.ToLogMessage();

                Log.Error(sessiomErrorMessage);
                // Any error escaping the loop fails the entire session, not only the current item.
                QueueRepository.DequeueAllBySessionId(config.ImagingSessionId);
                UpdateErrorMessage(config.ImagingSessionId, ImagingSessionState.Failed, sessiomErrorMessage);

                throw new NearNativeImagingException(eMessage + config.ImagingSessionId, e);
            }
            finally
            {
                batchTimer.Stop();
                // The empty list tells the consumer that no more batches follow; the wait then
                // blocks until every queued callback has run.
                batchProcessor?.AddMessage(new List<IImagingItem>());
                batchProcessor?.WaitUntilProcessingDone(int.MaxValue);
                // Runs on every exit, including early returns, and dequeues the rows still locked
                // for the last batch. Items reset by suspension go through the same call.
                QueueRepository.DequeueLocked(batch);
                Log.Info($"Total documents imaged by this agent: {completedDocumentCount}, total pages: {completedPageCount} in {batchTimer.Elapsed}");
            }
        }

        /// <summary>
        /// Processes the resizing session.
        /// </summary>
        /// <param name="config">The configuration.</param>
        /// <exception cref="NearNativeImagingException">If the session can not finish</exception>
        public void ProcessResizingSession(INearNativeProcessingConfig config)
        {
            bool suspendToken = false;
            var batchTimer = new Stopwatch();
            var completedDocumentCount = 0;
            var completedPageCount = 0;
            ICollection<ProductionImagingQueueItem> batch = null;
            IBackgroundMessageProcessor<IReadOnlyCollection<IImagingItem>> batchProcessor = null;

            try
            {
                batchTimer.Start();
                batch = ResizingQueueRepository.GetBatch(config.ImagingSessionId, config.BatchSize, config.AgentUid);

                if (batch.IsNullOrEmpty())
                {
                    Log.Info("Nothing to do, work may have been claimed by another agent.");
                    return;
                }

                var resizingProvider = new ResizingProvider();

                // Initialize the callback consumer
                if (config.ResizingBatchCompleted != null)
                {
                    batchProcessor = new BackgroundMessageProcessor<IReadOnlyCollection<IImagingItem>>(config.ResizingBatchCompleted, Log.Error);
                }

                // Loop until there are no more queue items
                using (var cancellationTokenSource = new CancellationTokenSource())
                {
                    Stopwatch sw = Stopwatch.StartNew();
                    while (batch.Count > 0)
                    {
                        var completed = new List<IImagingItem>();
                        foreach (var queueItem in batch)
                        {
                            try
                            {
                                config.ResizingItemStarted?.Invoke(queueItem);

                                IImagingItem newResult;

                                // Same attempt rule as imaging: an item is resized while Attempts
                                // is at most MaxAttempts.
                                if (queueItem.Attempts > config.MaxAttempts)
                                {
                                    newResult = TooManyResizingAttempts(config.MaxAttempts, queueItem);
                                }
                                else
                                {
                                    // Stored image paths are relative and are resolved against
                                    // ImageFilesRootPath before resizing.
                                    queueItem.ImageFilePaths = ItemRepository.GetImagePaths(queueItem.DocumentIdentifier)
                                        .Select(p => Path.Combine(config.ImageFilesRootPath, p)).ToList();
                                    Task<IImagingItem> task = resizingProvider.ResizeImageAsync(queueItem, cancellationTokenSource.Token);
                                    // The same 5-second polling rule as in imaging, driven by one
                                    // stopwatch for the whole run.
                                    while (!task.Wait(5000) || sw.ElapsedMilliseconds >= 5000)
                                    {
                                        if (cancellationTokenSource.IsCancellationRequested)
                                        {
                                            // Return after the cancellation token has been canceled and all queue row locks
                                            // are released after the current batch is exhausted.
                                            break;
                                        }
                                        sw.Restart();
                                        // Check to see if the session state has been set to a failed, cancelled or deleted state
                                        // if so exit.
                                        ImagingSessionState state = SessionRepository.GetSessionState(config.ImagingSessionId);
                                        if (state == ImagingSessionState.ResizingFailed || state == ImagingSessionState.ResizingCanceled
                                            || state == ImagingSessionState.ResizingDeleted)
                                        {
                                            Log.Info($"Exiting - the resizing session state has been set to [{state}]");
                                            suspendToken = true;
                                            // Resizing cancel, delete or failure clears only the
                                            // resizing queue.
                                            ResizingQueueRepository.DequeueAllBySessionId(config.ImagingSessionId);
                                            cancellationTokenSource.Cancel();
                                            continue;
                                        }
                                        // if the task didn't update the session within 5s, check to see if the application is shutting down
                                        // or the session is being paused.
                                        if (config.CancellationToken.IsCancellationRequested)
                                        {
                                            Log.Info("Exiting - processing has been canceled or suspended");
                                            suspendToken = true;
                                            // resetting all items that have not been committed and marked complete.
                                            IEnumerable<int> completedItemIds = completed.Select(ii => ii.Id);
                                            // Uncommitted items are reset so they can be resized
                                            // again after the suspension.
                                            List<ProductionImagingQueueItem> reseteables = batch.Where(qItem => !completedItemIds.Contains(qItem.ImagingItemId)).ToList();
                                            ResizingQueueRepository.Reset(reseteables);
                                            cancellationTokenSource.Cancel();
                                        }
                                    }
                                    // the task is complete so just continue processing
                                    newResult = suspendToken ? null : task.Result;
                                }
                                if (suspendToken)
                                {
                                    break;
                                }
                                completed.Add(newResult);
                                config.ResizingItemCompleted?.Invoke(newResult);
                            }
                            catch (Exception e)
                            {
                                // A failed resize is recorded as a failed attempt, so repeated
                                // failures eventually reach TooManyResizingAttempts.
                                Log.Error("Failed to resize image. " + queueItem + Environment.NewLine + e.ToLogMessage());
                                ResizingQueueRepository.LogFailedAttempt(queueItem.Id, e.ToLogMessage());
                            }
                        }
                        ItemRepository.UpdateResizingResults(completed);
                        batchProcessor?.AddMessage(completed);

                        var sessionCompletedPageCount = completed.Sum(i => i.TotalPages);
                        SessionRepository.UpdateResizedDocuments(config.ImagingSessionId, completed.Count, sessionCompletedPageCount);
                        completedDocumentCount += completed.Count;
                        completedPageCount += sessionCompletedPageCount;
                        Log.Info($"Batch resized. Resized documents: {completedDocumentCount}, resized pages: {completedPageCount}");

                        if (suspendToken)
                        {
                            return;
                        }
                        // Claim the next batch before removing the current one; an empty batch
                        // ends the run through the finally block.
                        var nextBatch = ResizingQueueRepository.GetBatch(config.ImagingSessionId, config.BatchSize, config.AgentUid);
                        if (nextBatch.Count == 0)
                        {
                            return;
                        }
                        ResizingQueueRepository.DequeueLocked(batch);
                        batch = nextBatch;
                    }
                }
            }
            catch (Exception e)
            {
                const string eMessage = "Failed to process imaging session Id: ";
                string sessiomErrorMessage = eMessage + config.ImagingSessionId + " Error: " + e.ToLogMessage();

                Log.Error(sessiomErrorMessage);
                // A resizing failure sets ResizingFailed, not Failed, so the imaging outcome
                // is kept.
                ResizingQueueRepository.DequeueAllBySessionId(config.ImagingSessionId);
                UpdateErrorMessage(config.ImagingSessionId, ImagingSessionState.ResizingFailed, sessiomErrorMessage);

                throw new NearNativeImagingException(eMessage + config.ImagingSessionId, e);
            }
            finally
            {
                batchTimer.Stop();
                // Signals the consumer we are done
                batchProcessor?.AddMessage(new List<IImagingItem>());
                batchProcessor?.WaitUntilProcessingDone(int.MaxValue);
                ResizingQueueRepository.DequeueLocked(batch);
                Log.Info($"Total documents resized by this agent: {completedDocumentCount}, total pages: {completedPageCount}, in {batchTimer.Elapsed}");
            }
        }

        /// <summary>
        /// Prepares session by loading the imaging queue with imaging items.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <exception cref="NearNativeImagingException">Session can not be prepared</exception>
        public void PrepareImagingSession(int sessionId)
        {
            try
            {
                // The output directory is checked before anything is queued, so a session that
                // cannot be written never gets queue rows.
                ValidateSession(sessionId);
                QueueRepository.Enqueue(sessionId);
                // InProgress is set only after the queue is filled, so agents never see an
                // InProgress session before its rows exist.
                UpdateImagingSessionState(sessionId, ImagingSessionState.InProgress);
            }
            catch (Exception e)
            {
                const string eMessage = "Failed to prepare session for processing. Id: ";
                string sessionErrorMessage = eMessage + sessionId + " Error: " + e.ToLogMessage();
                Log.Error(sessionErrorMessage);
                // Queue rows that may already have been added are removed before the session is
                // marked Failed.
                QueueRepository.DequeueAllBySessionId(sessionId);
                UpdateErrorMessage(sessionId, ImagingSessionState.Failed, sessionErrorMessage);
                throw new NearNativeImagingException(eMessage + sessionId, e);
            }
        }

        /// <summary>
        /// Prepares the resizing session.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <exception cref="NearNativeImagingException">Session can not be prepared</exception>
        public void PrepareResizingSession(int sessionId)
        {
            try
            {
                ValidateSession(sessionId);
                ResizingQueueRepository.Enqueue(sessionId);
                // ResizingInProgress is set only after the resizing queue is filled.
                UpdateImagingSessionState(sessionId, ImagingSessionState.ResizingInProgress);
            }
            catch (Exception e)
            {
                const string eMessage = "Failed to prepare session for resizing. Id: ";
                string sessionErrorMessage = eMessage + sessionId + " Error: " + e.ToLogMessage();
                Log.Error(sessionErrorMessage);
                ResizingQueueRepository.DequeueAllBySessionId(sessionId);
                UpdateErrorMessage(sessionId, ImagingSessionState.ResizingFailed, sessionErrorMessage);
                throw new NearNativeImagingException(eMessage + sessionId, e);
            }
        }

        #endregion

        #region Methods

        private static IImagingItem TooManyImagingAttempts(int maxAttempts, ProductionImagingQueueItem queueItem)
        {
            Log.Info("Item has exceeded max imaging attempts of " + maxAttempts + " and will be removed from the queue. " + queueItem + Environment.NewLine + queueItem.ErrorMessage);
            // A default message is written onto the queue item so the Error item always carries
            // some error text.
            if (string.IsNullOrEmpty(queueItem.ErrorMessage))
            {
                queueItem.ErrorMessage = "Item has exceeded max attempts";
            }

            // StartTime and EndTime are both set now, because no imaging was done.
            return new ImagingItem
            {
                StartTime = DateTime.UtcNow,
                Id = queueItem.ImagingItemId,
                ImagingSessionId = queueItem.ImagingSessionId,
                DocumentIdentifier = queueItem.DocumentIdentifier,
                ProducedImageFileName = queueItem.ProducedImageFileName,
                SourceFile = queueItem.SourceFile,
                SourceFileTypeId = queueItem.SourceFileTypeId,
                TimeZoneId = queueItem.TimeZoneId,
                ItemState = ImagingItemState.Fail,
                TotalPages = 0,
                FileList = Enumerable.Empty<string>(),
                ErrorMessage = queueItem.ErrorMessage,
                EndTime = DateTime.UtcNow
            };
        }

        private static IImagingItem TooManyResizingAttempts(int maxAttempts, ProductionImagingQueueItem queueItem)
        {
            Log.Info("Item has exceeded max resizing attempts of " + maxAttempts + " and will be removed from the queue. " + queueItem + Environment.NewLine + queueItem.ErrorMessage);
            if (string.IsNullOrEmpty(queueItem.ErrorMessage))
            {
                queueItem.ErrorMessage = "Item has exceeded max attempts";
            }

            // Only the resizing fields and the resizing state are set; the imaging timestamps are
            // left unset.
            return new ImagingItem
            {
                ResizingStartTime = DateTime.UtcNow,
                Id = queueItem.ImagingItemId,
                ImagingSessionId = queueItem.ImagingSessionId,
                DocumentIdentifier = queueItem.DocumentIdentifier,
                ProducedImageFileName = queueItem.ProducedImageFileName,
                SourceFile = queueItem.SourceFile,
                SourceFileTypeId = queueItem.SourceFileTypeId,
                TimeZoneId = queueItem.TimeZoneId,
                ResizingItemState = ResizingItemState.Fail,
                TotalPages = 0,
                FileList = Enumerable.Empty<string>(),
                ErrorMessage = queueItem.ErrorMessage,
                ResizingEndTime = DateTime.UtcNow
            };
        }

        /// <summary>
        /// Validates the output location.
        /// </summary>
        /// <param name="outputLocation">The output location.</param>
        /// <exception cref="DirectoryNotFoundException">Output directory not found at: + outputLocation</exception>
        /// <exception cref="UnauthorizedAccessException">The current account does not have write permission (required) to the output directory + outputLocation</exception>
        private static void ValidateOutputLocation(string outputLocation)
        {
            if (!Directory.Exists(outputLocation))
            {
                throw new DirectoryNotFoundException("Output directory not found at: " + outputLocation);
            }
            // The directory must exist and also be writable by the service account; either failure
            // stops preparation.
            if (!PathUtils.CanWrite(outputLocation))
            {
                throw new UnauthorizedAccessException("The current account does not have write permission (required) to the output directory located at: " + outputLocation);
            }
        }

        private void CancelImagingSession(int sessionId)
        {
            QueueRepository.DequeueAllBySessionId(sessionId);
            UpdateImagingSessionState(sessionId, ImagingSessionState.Canceled);
        }

        private void CancelResizingSession(int sessionId)
        {
            ResizingQueueRepository.DequeueAllBySessionId(sessionId);
            UpdateImagingSessionState(sessionId, ImagingSessionState.ResizingCanceled);
        }

        private void DeleteImagingSession(int sessionId)
        {
            QueueRepository.DequeueAllBySessionId(sessionId);
            UpdateImagingSessionState(sessionId, ImagingSessionState.Deleted);
        }

        private void DeleteResizingSession(int sessionId)
        {
            ResizingQueueRepository.DequeueAllBySessionId(sessionId);
            UpdateImagingSessionState(sessionId, ImagingSessionState.ResizingDeleted);
        }

        /// <summary>
        /// Confirms that the session is valid and can continue to be prepared.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        private void ValidateSession(int sessionId)
        {
            IImagingSession session = SessionRepository.GetImagingSessionById(sessionId);
            // A null session throws here, and the prepare methods then fail that session id.
            ValidateOutputLocation(session.OutputLocation);
        }

        #endregion
    }
}
