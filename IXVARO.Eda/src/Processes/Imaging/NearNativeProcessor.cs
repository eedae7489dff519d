/*
 * Drives near-native imaging sessions through three stages for one agent. PrepareSessions and
 * FinalizeSessions keep claiming sessions from EdaCase.NearNative until none is left, while
 * ProcessSession claims a single session and runs it asynchronously. The imagingSession field
 * holds the session being worked on and is shared by the callbacks, HandleError and the lazily
 * built manager. HandleError logs each error, stores it as an AgentFailure exception and keeps it
 * in LastException rather than rethrowing, so callers must check LastException. Cancellation is
 * polled through IsCancelled, and UpdateProcess is called as work advances.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VELMELIA.Logging;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;
using NearNativeImagingContract;
using NearNativeImagingContract.DataObjects;
using NearNativeImagingContract.Processing;

namespace IXVARO.Eda.Processes.Imaging
{
    public class NearNativeProcessor : AgentProcessorBase
    {
        #region Agent Configuration
        
        /// <summary>
        /// Copied into the processing config for each ProcessSession run.
        /// </summary>
        public int BatchSize { get; set; }

        /// <summary>
        /// Get or set the maximum attempts to process per item.
        /// </summary>
        public int MaxAttempts { get; set; }
        
        #endregion
        
        /// <summary>
        /// The session currently claimed; each claim overwrites it, HandleError refreshes it, and
        /// the callbacks read it during processing.
        /// </summary>
        private IImagingSession imagingSession;
        private IxvaroNearNativeManager ixvaroNearNativeMgr;
        /// <summary>
        /// Built on first use with whatever session the field holds at that moment; BatchCompleted
        /// and GenerateLogViewerCsvFile still pass it the current session explicitly.
        /// </summary>
        private IxvaroNearNativeManager IxvaroNearNativeMgr => ixvaroNearNativeMgr ??= new IxvaroNearNativeManager(EdaCase, imagingSession);

        /// <summary>
        /// Finalizes claimed sessions one after another until none remain; a failure on one session
        /// is recorded and the loop claims the next.
        /// </summary>
        public void FinalizeSessions()
        {
            try
            {
                var imgProcessing = EdaCase.NearNative;
                imagingSession = imgProcessing.GetSessionToFinalizeImaging();

                // A null on the first claim means no session is waiting, possibly because another
                // agent took it.
                if (imagingSession == null)
                {
                    Log.Info("Nothing to do, work may have been claimed by another agent.");
                    return;
                }
                
                while (imagingSession != null)
                {
                    try
                    {
                        Log.Info("Finalizing session Id: " + imagingSession.Id);

                        imgProcessing.FinalizeImagingSession(imagingSession.Id);

                        LogResults(imagingSession);
                        
                        Log.Info("Finished finalizing session Id: " + imagingSession.Id);

                        // Cancellation is checked only between sessions, after one has finished
                        // successfully.
                        if (IsCancelled())
                        {
                            Log.Info("Agent processing canceled");
                            return;
                        }

                        this.UpdateProcess();
                    }
                    catch (Exception ex)
                    {
                        HandleError(Activities.NearNativeImagingFinalize, "Failed to finalize Near Native Imaging session id: " + imagingSession.Id, ex);
                    }
                    finally
                    {
                        // Runs for every claimed session, including failed ones and the return on
                        // cancellation, so each session gets its log viewer CSV.
                        IxvaroNearNativeMgr.GenerateLogViewerCsvFile(imagingSession);
                    }

                    // Claiming the next session after the CSV is written keeps the loop going
                    // until the store has nothing left to finalize.
                    imagingSession = imgProcessing.GetSessionToFinalizeImaging();
                }
            }
            catch (Exception ex)
            {
                HandleError(Activities.NearNativeImagingFinalize, "Failed to finalize Near Native Imaging sessions", ex);
            }
        }

        /// <summary>
        /// Uses the same claim-until-empty loop as FinalizeSessions, but for sessions awaiting
        /// preparation and without the CSV step.
        /// </summary>
        public void PrepareSessions()
        {
            try
            {
                var imgProcessing = EdaCase.NearNative;
                imagingSession = imgProcessing.GetSessionToPrepareImaging();

                if (imagingSession == null)
                {
                    Log.Info("Nothing to do, work may have been claimed by another agent.");
                    return;
                }
                
                while (imagingSession != null)
                {
                    try
                    {
                        Log.Info("Preparing session Id: " + imagingSession.Id);

                        imgProcessing.PrepareImagingSession(imagingSession.Id);

                        Log.Info("Finished preparing session Id: " + imagingSession.Id);

                        if (IsCancelled())
                        {
                            Log.Info("Agent processing canceled");
                            return;
                        }

                        this.UpdateProcess();
                    }
                    catch (Exception ex)
                    {
                        HandleError(Activities.NearNativeImagingPrepare, "Failed to prepare Near Native Imaging session id: " + imagingSession.Id, ex);
                    }

                    imagingSession = imgProcessing.GetSessionToPrepareImaging();
                }
            }
            catch (Exception ex)
            {
                HandleError(Activities.NearNativeImagingPrepare, "Failed to prepare Near Native Imaging sessions", ex);
            }
        }

        /// <summary>
        /// Process a single session.
        /// </summary>
        public void ProcessSession()
        {
            // Declared outside the try so the general catch can tell whether the NearNative handle
            // was obtained before the failure.
            var imgProcessing = null as INearNativeProcessing; 
            // Stays 0 when the failure happens before a session is claimed, so the error messages
            // then name session 0.
            var imagingSessionId = 0;
            
            try
            {
                imgProcessing = EdaCase.NearNative;
                imagingSession = imgProcessing.GetSessionToProcessImaging();

                if (imagingSession == null)
                {
                    Log.Info("Nothing to do, work may have been claimed by another agent.");
                    return;
                }
                
                imagingSessionId = imagingSession.Id;
                Log.Info("Imaging session Id: " + imagingSessionId);
                LogConfiguration(imagingSession);
                
                // Setup a cancellation token and feed it though to the API for responsiveness
                using (var cancellationTokenSource = new CancellationTokenSource())
                {
                    // Create an API processing config and pass some callbacks
                    // to IXVARO to pick up batches of processed items
                    var processingConfig = new NearNativeProcessingConfig
                    {
                        ImagingSessionId = imagingSessionId,

                        AgentUid = this.AgentUid, 

                        BatchSize = this.BatchSize,
                        MaxAttempts = this.MaxAttempts,
                        
                        CancellationToken = cancellationTokenSource.Token,

                        ImagingBatchCompleted = BatchCompleted,
                        ImagingItemStarted = ItemStarted
                    };

                    // BatchCompleted stores finished batches through the manager, and ItemStarted
                    // reports each file as imaging begins.
                    Task processingTask = imgProcessing.ProcessImagingSessionAsync(processingConfig);
                    // Polls every 5 seconds so cancellation and progress updates stay responsive
                    // while the API works; Wait rethrows the error of a faulted or cancelled task
                    // as an AggregateException, which the catches below handle.
                    while (!processingTask.Wait(5000))
                    {
                        // The token is cancelled at most once; later polls see
                        // IsCancellationRequested and skip this step.
                        if (IsCancelled() && !cancellationTokenSource.IsCancellationRequested)
                        {
                            Log.Info("Agent processing canceled");
                            cancellationTokenSource.Cancel();
                        }

                        this.UpdateProcess();
                    }
                    
                    if (processingTask.IsFaulted)
                    {
                        HandleError(Activities.NearNativeImagingProcess, $"Failed to process Near Native Imaging session Id: {imagingSessionId}", processingTask.Exception);
                        return;
                    }

                    if (processingTask.IsCompleted)
                    {
                        Log.Info("Finished imaging session Id: " + imagingSessionId);
                    }
                }
            }
            catch (AggregateException aggEx) when (aggEx.InnerException is OperationCanceledException && IsCancelled())
            {
                // An operation-cancelled error while the agent is cancelled is treated as a normal
                // stop and only logged.
                Log.Info("Imaging session Id: " + imagingSessionId + " stopped after agent processing canceled");
            }
            catch (AggregateException aggEx)
            {
                // Other aggregated failures are recorded; unlike the general handler below, this
                // handler does not call FailImagingSession.
                HandleError(Activities.NearNativeImagingProcess, $"Failed to process Near Native Imaging session Id: {imagingSessionId}", aggEx);
            }
            catch (NearNativeImagingException nniException)
            {
                HandleError(Activities.NearNativeImagingProcess, $"Failed to process Near Native Imaging session Id: {imagingSessionId}", nniException);
            }
            catch (Exception ex)
            {
                if (imgProcessing != null)
                {
                    // Marks the session as failed in the store, but only when the NearNative
                    // handle was obtained.
                    imgProcessing.FailImagingSession(imagingSessionId, ex.ToLogMessage(20));
                }
                HandleError(Activities.NearNativeImagingProcess, $"Failed to process Near Native Imaging session Id: {imagingSessionId}", ex);
            }
        }

        /// <summary>
        /// Hands each finished batch, together with the current session and this agent's ids, to
        /// the manager's PopulateIxvaro.
        /// </summary>
        private void BatchCompleted(IReadOnlyCollection<IImagingItem> items)
        {
            IxvaroNearNativeMgr.PopulateIxvaro(items, imagingSession, AgentUid, AgentInstanceId);
        }

        /// <summary>
        /// Records a failure without rethrowing it: logs it, keeps it in LastException and stores
        /// an AgentFailure exception whose config is the session id, or null when no session is
        /// claimed.
        /// </summary>
        private void HandleError(Activities activity, string message, Exception exception)
        {
            Log.Error($"{message} {Environment.NewLine} {exception.ToLogMessage(20)}");
            LastException = exception;
            
            var exceptionItem = new ExceptionItem
            {
                AgentInstanceId = AgentInstanceId,
                Activity = activity,
                Category = EdaExceptionCategory.Exceptions,
                ExceptionType = EdaExceptionType.AgentFailure,
                Message = message,
                Detail = exception.ToLogMessage(20),
                Config = imagingSession?.Id.ToString(),
                ProcSessId = ProcessingSessionId
            };
            EdaCase.ExceptionsModel.AddException(exceptionItem);

            try
            {
                if (imagingSession != null)
                {
                    // Reloads the session so later steps, such as the CSV written in
                    // FinalizeSessions, see its state after the failure; if the reload fails, the
                    // old object is kept.
                    imagingSession = EdaCase.NearNative.GetSession(imagingSession.Id);
                }
            }
            catch
            {
            }
        }

        private void ItemCompleted(IImagingItem item)
        {
        }

        private void ItemStarted(INewImagingItem item)
        {
            // Passes the item's source file so progress shows which file is being imaged.
            this.UpdateProcess(fileName: item.SourceFile);
        }

        private void LogConfiguration(IImagingSession imgSession)
        {
            Log.Info("MaxNearNativeImagingAgents: " + EdaCase.Properties.MaxNearNativeImagingAgents);
            Log.Info("NearNativeImagingBatchSize: " + EdaCase.Properties.NearNativeImagingBatchSize);
            Log.Info("TotalDocsToBeImaged: " + imgSession.TotalDocsToBeImaged +
                ", OutputType: " + imgSession.OutputType +
                ", ColorType: " + imgSession.ColorType +
                ", OutputFormat: " + imgSession.OutputFormat +
                ", HorizontalResolution: " + imgSession.HorizontalResolution +
                ", VerticalResolution: " + imgSession.VerticalResolution +
                ", PixelFormat: " + imgSession.PixelFormat +
                ", PowerPointImagingType: " + imgSession.PowerPointType);
        }

        /// <summary>
        /// Logs duration and throughput, skipping a session that lacks a start or last-updated time
        /// or has zero elapsed hours.
        /// </summary>
        private void LogResults(IImagingSession imgSession)
        {
            if (imgSession.SessionStartTime is null || imgSession.LastUpdated is null)
                return;
            
            var timeSpan = imagingSession.LastUpdated.Value - imagingSession.SessionStartTime.Value;
            var totalHours = timeSpan.TotalHours;

            if (totalHours == 0)
                return;
            
            Log.Info($"Session State: {imgSession.State}, StartTime: {imgSession.SessionStartTime.Value.ToLocalTime():s}, EndTime: {imgSession.LastUpdated.Value.ToLocalTime():s}, ProcessedDocuments: {imgSession.ProcessedDocuments:N0} (Total Pages: {imgSession.ProcessedPages:N0}) in {timeSpan}");
            // Example: 12,000 processed pages between 10:00 and 12:30 give 2.5 hours, which logs
            // 4,800 pages/hour.
            Log.Info($"Throughput: {imgSession.ProcessedPages / totalHours:N0} pages/hour");
        }
    }
}
