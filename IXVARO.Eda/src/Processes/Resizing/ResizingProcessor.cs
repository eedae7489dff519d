/*
 * Drives the near native imaging service through the three resizing stages for a session: prepare,
 * process and finalize. Prepare and finalize each claim sessions one after another until the
 * service returns none. Process claims a single session and polls its asynchronous task every five
 * seconds. All three stages share the resizingSession field, which HandleError also refreshes from
 * the service. Errors are not thrown: HandleError logs each one, stores an exception record and
 * sets LastException, so the calling process can rethrow it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VELMELIA.Logging;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;
using IXVARO.Eda.Models;
using NearNativeImagingContract;
using NearNativeImagingContract.DataObjects;
using NearNativeImagingContract.Processing;
using Log = VELMELIA.Logging.Log;
using NearNativeProcessingConfig = NearNativeImagingContract.Processing.NearNativeProcessingConfig;

namespace IXVARO.Eda.Processes.Resizing
{
    /// <inheritdoc />
    public class ResizingProcessor : AgentProcessorBase
    {
        #region Properties

        /// <summary>
        /// <para>Number of documents to process per batch.</para>
        /// </summary>
        public int BatchSize { get; set; }

        /// <summary>
        /// <para>Max number of times to try to resize a document item if there is an error.</para>
        /// </summary>
        public int MaxAttempts { get; set; }

        private IxvaroResizingManager ixvaroResizingMgr;
        /// <summary>
        /// Built on first access with whatever resizingSession holds at that moment, then reused.
        /// Later sessions are not passed to its constructor again and reach it only through method
        /// arguments.
        /// </summary>
        private IxvaroResizingManager IxvaroResizingMgr
        {
            get
            {
                return (ixvaroResizingMgr ?? (ixvaroResizingMgr = new IxvaroResizingManager(EdaCase, resizingSession)));
            }
        }
        #endregion


        /// <summary>
        /// The session the current stage is working on. It is reassigned on each claim and replaced
        /// by HandleError with a fresh copy from the service.
        /// </summary>
        private IImagingSession resizingSession;

        /// <summary>
        /// Finalizes claimed sessions until the service returns none or the agent is cancelled. A
        /// failure on one session is recorded, and the loop still claims the next one.
        /// </summary>
        public void FinalizeSessions()
        {
            try
            {
                var imagingSvc = EdaCase.NearNative;
                resizingSession = imagingSvc.GetSessionToFinalizeResizing();

                // A null on the first claim is logged as no work rather than treated as an error,
                // because another agent may already hold the sessions.
                if (resizingSession == null)
                {
                    Log.Info($"Nothing to do, work may have been claimed by another agent.");
                    return;
                }

                while (resizingSession != null)
                {
                    try
                    {
                        Log.Info($"Finalizing session Id: {resizingSession.Id}");
                        imagingSvc.FinalizeResizingSession(resizingSession.Id);
                        LogResults();
                        Log.Info($"Finished finalizing session Id: {resizingSession.Id}");

                        if (IsCancelled())
                        {
                            Log.Info($"Agent processing canceled");
                            break;
                        }

                        // Called with default arguments once per finished session, so
                        // ignoreInterval and checkMaxAgents are both false.
                        UpdateProcess();
                    }
                    catch (Exception ex)
                    {
                        HandleError(Activities.NearNativeResizingFinalize, $"Failed to finalize Resizing session id: " +
                            $"{resizingSession.Id}", ex);
                    }
                    finally
                    {
                        // Runs after success, after a failure, and on the cancellation break, so
                        // every claimed session gets its log viewer CSV. If this call throws, the
                        // outer catch records the error and the loop ends.
                        IxvaroResizingMgr.GenerateLogViewerCsvFile(resizingSession);
                    }

                    // The next claim also follows a failed session, so one bad session does not
                    // stop the others.
                    resizingSession = imagingSvc.GetSessionToFinalizeResizing();
                }
            }
            catch (Exception ex)
            {
                HandleError(Activities.NearNativeResizingFinalize, "Failed to finalize Resizing sessions", ex);
            }
        }

        /// <summary>
        /// Uses the same claim-and-loop pattern as FinalizeSessions but has no CSV step. A
        /// per-session error goes to HandleError, and the next session is still claimed.
        /// </summary>
        public void PrepareSessions()
        {
            try
            {
                var imagingSvc = EdaCase.NearNative;

                resizingSession = imagingSvc.GetSessionToPrepareResizing();
                if (resizingSession == null)
                {
                    Log.Info($"Nothing to do, work may have been claimed by another agent.");
                    return;
                }

                while (resizingSession != null)
                {
                    try
                    {
                        Log.Info($"Preparing session Id: {resizingSession.Id}");
                        imagingSvc.PrepareResizingSession(resizingSession.Id);
                        Log.Info($"Finished preparing session Id: {resizingSession.Id}");

                        if (IsCancelled())
                        {
                            Log.Info($"Agent processing canceled");
                            // Breaking here skips the next claim, so a cancelled agent leaves any
                            // remaining sessions for other agents.
                            break;
                        }

                        UpdateProcess();
                    }
                    catch (Exception ex)
                    {
                        HandleError(Activities.NearNativeResizingPrepare, $"Failed to prepare Resizing session id: "
                            + $"{resizingSession.Id}", ex);
                    }

                    resizingSession = imagingSvc.GetSessionToPrepareResizing();
                }
            }
            catch (Exception ex)
            {
                HandleError(Activities.NearNativeResizingPrepare, $"Failed to prepare Resizing sessions", ex);
            }
        }

        /// <summary>
        /// Claims one session and starts its asynchronous processing with this agent's settings and
        /// callbacks. While waiting, it keeps the agent's status current and passes cancellation on
        /// to the task.
        /// </summary>
        public void ProcessSession()
        {
            INearNativeProcessing imagingSvc = null;
            // Declared outside the try so the catch blocks can name the session. It stays 0 if the
            // failure happens before a session is claimed.
            var imagingSessionId = 0;

            try
            {
                imagingSvc = EdaCase.NearNative;

                resizingSession = imagingSvc.GetSessionToProcessResizing();
                if (resizingSession == null)
                {
                    Log.Info($"No resizing to do, work may have been claimed by another agent.");
                    return;
                }

                imagingSessionId = resizingSession.Id;

                Log.Info($"Imaging session Id: {imagingSessionId}");
                LogConfiguration();

                using (var cancellationTokenSource = new CancellationTokenSource())
                {
                    // BatchCompleted and ItemStarted are passed as callbacks, so the service calls
                    // back into this agent while the task runs. Reading ImagesRootPath builds the
                    // manager with the session just claimed, if it does not exist yet.
                    var processingConfig = new NearNativeProcessingConfig
                    {
                        ImagingSessionId = imagingSessionId,
                        AgentUid = AgentUid,
                        BatchSize = BatchSize,
                        MaxAttempts = MaxAttempts,
                        CancellationToken = cancellationTokenSource.Token,
                        ResizingBatchCompleted = BatchCompleted,
                        ResizingItemStarted = ItemStarted,
                        ImageFilesRootPath = IxvaroResizingMgr.ImagesRootPath
                    };

                    Task currentTask = imagingSvc.ProcessResizingSessionAsync(processingConfig);

                    // Wait(5000) returns false while the task is still running. For example, a 12
                    // second task gives two passes through the body before Wait returns true. Wait
                    // rethrows a faulted or cancelled task's error as an AggregateException, which
                    // the first catch below records.
                    while (!currentTask.Wait(5000))
                    {
                        // Cancel is requested only once, because IsCancellationRequested stops
                        // repeat calls. The loop keeps waiting until the task itself stops.
                        if (IsCancelled() && !cancellationTokenSource.IsCancellationRequested)
                        {
                            Log.Info($"Agent processing canceled");
                            cancellationTokenSource.Cancel();
                        }
                        //Updates process state and maintains agent latency timestamp.
                        UpdateProcess();
                    }

                    if (currentTask.IsFaulted)
                    {
                        HandleError(Activities.NearNativeResizing,
                            $"Failed to process Resizing session Id: {imagingSessionId}",
                            currentTask.Exception);
                    }
                    else if (currentTask.IsCompleted)
                    {
                        Log.Info($"Finished imaging session Id: {imagingSessionId}");
                    }
                }
            }
            catch (AggregateException aex)
            {
                HandleError(Activities.NearNativeResizing, $"Failed to process Resizing session Id: {imagingSessionId}", aex);
            }
            catch (NearNativeImagingException ex)
            {
                HandleError(Activities.NearNativeResizing, $"Failed to process Resizing session Id: {imagingSessionId}", ex);
            }
            catch (Exception ex)
            {
                // Only this general catch marks the session as failed in the service. The
                // null-conditional covers a failure before EdaCase.NearNative was obtained.
                imagingSvc?.FailResizingSession(imagingSessionId, ex.ToLogMessage());
                HandleError(Activities.NearNativeResizing, $"Failed to process Resizing session Id: {imagingSessionId}", ex);
            }
        }

        /// <summary>
        /// Indicates that a batch has completed. Should only occur after all results have been updated.
        /// </summary>
        /// <param name="items">Items that completed successfully</param>
        private void BatchCompleted(IReadOnlyCollection<IImagingItem> items)
        {
            // Hands each finished batch reported by the service to the manager, together with the
            // current session and this agent's identifiers.
            IxvaroResizingMgr.PopulateIxvaro(items, resizingSession, AgentUid, AgentInstanceId);
        }

        #region Private methods

        /// <summary>
        /// Logs the error, keeps it as LastException and adds a General Failure record whose Config
        /// holds the session id when a session is set. Each call overwrites LastException, so only
        /// the latest error survives.
        /// </summary>
        private void HandleError(Activities activity, string message, Exception exception)
        {
            Log.Error($"{message} {Environment.NewLine} {exception.ToLogMessage()}");

            LastException = exception;

            var exceptionItem = new ExceptionItem
            {
                AgentInstanceId = AgentInstanceId,
                Activity = activity,
                Category = EdaExceptionCategory.General,
                ExceptionType = EdaExceptionType.Failure,
                Message = message,
                Detail = exception.ToLogMessage(),
                Config = resizingSession?.Id.ToString(),
                ProcSessId = ProcessingSessionId
            };

            EdaCase.ExceptionsModel.AddException(exceptionItem);

            // Best attempt to get an updated version of the resizing session in case it was cancelled or failed
            try
            {
                if (resizingSession != null)
                {
                    // The refreshed session replaces the field so that later steps, such as the
                    // CSV in FinalizeSessions, see its current state. Any error here is swallowed
                    // so it cannot hide the error being handled.
                    resizingSession = EdaCase.NearNative.GetSession(resizingSession.Id);
                }
            }
            catch
            {
                // Do Nothing
            }
        }

        /// <summary>
        /// Indicates that an item has started processing (first off to workers)
        /// </summary>
        /// <param name="item">Item being processed</param>
        private void ItemStarted(INewImagingItem item)
        {
            // Sends an update naming the item's source file, with ignoreInterval true and
            // checkMaxAgents false.
            UpdateProcess(true, false, item.SourceFile);
        }

        private void LogConfiguration()
        {
            Log.Info($"MaxNearNativeImagingAgents: {EdaCase.Properties.MaxNearNativeImagingAgents}");
            Log.Info($"NearNativeImagingBatchSize: {EdaCase.Properties.NearNativeImagingBatchSize}");
        }

        /// <summary>
        /// Logs the session's duration and its rate in pages per hour, using its start and
        /// last-updated times.
        /// </summary>
        private void LogResults()
        {
            //This will throw up if the required information isn't present.
            if (resizingSession.SessionStartTime == null || resizingSession.LastUpdated == null)
            {
                // Both times are required, so nothing is logged when either one is null.
                return;
            }

            var timetakenTimeSpan = resizingSession.LastUpdated.Value - resizingSession.SessionStartTime.Value;
            // The rate is measured in hours. For example, 9,000 pages over 1.5 hours logs 6,000
            // pages/hour.
            double timeTaken = timetakenTimeSpan.TotalHours;

            // Stops when start and last update are equal, which would otherwise divide the page
            // count by zero.
            if (timeTaken == 0) { return; }

            // Both times are shown in local time using the sortable "s" format.
            Log.Info($"Session State: {resizingSession.State}, StartTime: {resizingSession.SessionStartTime.Value.ToLocalTime():s}, " +
                $"EndTime: {resizingSession.LastUpdated.Value.ToLocalTime():s}, ProcessedDocuments: " +
                $"{resizingSession.ProcessedDocuments:N0} (Total Pages: {resizingSession.ProcessedPages:N0}) in {timetakenTimeSpan}");
            Log.Info($"Throughput: " +
                $"{(resizingSession.ProcessedPages / timeTaken):N0} pages/hour");
        }

        #endregion
    }
}
