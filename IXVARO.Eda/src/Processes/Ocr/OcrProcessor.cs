using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Util;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;
using IXVARO.EdaCommon;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Queues;
using IXVARO.Eda.Config;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Eda.Repositories;
using IXVARO.Eda.Util;
using Log = VELMELIA.Logging.Log;

namespace IXVARO.Eda.Processes.Ocr
{
    /// <inheritdoc />
    public class OcrProcessor : AgentProcessorBase, IDisposable
    {
        private DpsOcrServer _server;
        /// <summary>
        /// Tick 0 until Execute sets it, so a throughput worked out before that would use a very
        /// long elapsed time.
        /// </summary>
        private DateTime _start = new DateTime(0L);

        #region Properties

        public Activities Activity { get; set; }

        public EdaData.Processes OcrProcessType { get; set; }

        #endregion

        /// <summary>
        /// Executes the chosen OCR engine
        /// </summary>
        public override void Execute()
        {
            var fsp = new FileSizeFormatProvider();
            // All throughput and run-time figures are measured from this point.
            _start = DateTime.Now;
            var total = 0;
            var success = 0;
            var failure = 0;

            AgentProgress.InputSize = 0L;
            AgentProgress.Throughput = 0;

            var totalOcrTimeTaken = TimeSpan.Zero;
            var totalExtractionTimeTaken = TimeSpan.Zero;

            InventoryItem inventoryItem = null;
            var queueModel = EdaCase.ProcessQueueModel;

            try
            {
                //This is the first call to update the process. Must be checkMaxAgents, so that not too many agents are running at a time.
                UpdateProcess(true, true);

                Configure();

                Log.Info($"Processing {OcrProcessType} queue");

                Log.Info("Processing Session Id: {0}", ProcessingSessionId);

                // filter by queued items for this process
                foreach (var ii in queueModel.IterateQueueItems(AgentUid, OcrProcessType, ProcessingSessionId))
                {
                    inventoryItem = ii;

                    // The queue can hand out items from a different session, so the current
                    // session follows whichever item is being worked on.
                    if (inventoryItem.ProcessQueueItem.ProcSessId != ProcessingSessionId)
                    {
                        ProcessingSessionId = inventoryItem.ProcessQueueItem.ProcSessId;
                        Log.Info("Processing Session Id: {0}", ProcessingSessionId);
                    }
                    // Strictly greater than: with a maximum of 3, an item is only given up on once
                    // its attempt count reaches 4.
                    if (inventoryItem.ProcessQueueItem.Attempts > EdaCase.Properties.MaxAgentAttempts)
                    {
                        TooManyAttempts(inventoryItem);
                        continue;
                    }
                    // Attempts are reset before stopping so that a cancel does not count against
                    // the item in the next agent.
                    if (IsCancelled())
                    {
                        //making sure to reset attempts. An agent calling this will try it again if needed.
                        queueModel.ResetAttempts(inventoryItem.ProcessQueueItem.Id);
                        break;
                    }

                    total++;
                    AgentProgress.InputSize += inventoryItem.Size;

                    try
                    {
                        Log.Info($"OCR-START: [#{total}] Id: {inventoryItem.Id} Input: {inventoryItem.GetFullPath(EdaCase)} " +
                                 $"({string.Format(fsp, "{0:fs}", inventoryItem.Size)})");

                        _server.OcrInventoryItem(EdaCase, inventoryItem, Activity, ProcessingSessionId);

                        totalOcrTimeTaken += _server.LastDocumentOcrTime;
                        totalExtractionTimeTaken += _server.LastDocumentExtractionTime;
                        success++;
                    }
                    catch (Exception ex)
                    {
                        failure++;

                        // A full disk ends the whole run, because further items would fail in the
                        // same way.
                        if (DiskFullException(ex)) { throw; }

                        // if this is a DB exception indicating a resource or timeout issue, retry
                        if (IsRetriableError(ex))
                        {
                            Log.Error($"Exiting agent on this error and setting failed attempt " +
                                      $"for inventory item {inventoryItem.Id} to retry in another agent. {ex.ToLogMessage()}");
                            // Rethrowing leaves the item queued, and the outer catch logs a failed
                            // attempt so another agent can retry it.
                            throw;
                        }

                        // else ack as failure and continue
                    }
                    finally
                    {
                        // Runs after failures too, so the per-document timings logged here may be
                        // left over from the previous document.
                        Log.Info($"OCR-COMPLETE: ElapsedMS: {_server.LastDocumentTotalTime.TotalMilliseconds:N0} " +
                                 $"OcrMS: {_server.LastDocumentOcrTime.TotalMilliseconds:N0} " +
                                 $"ExtractionMS: {_server.LastDocumentExtractionTime.TotalMilliseconds:N0}  " +
                                 $"Overhead: {_server.ExtractionOverhead:0%}");
                    }


                    // A document that failed in a non-retriable way is still dequeued, so it is
                    // not OCR'd again.
                    queueModel.Dequeue(inventoryItem.ProcessQueueItem.Id);

                    // recalculate agents
                    // This validates if this agent is below max agent or exit
                    UpdateProcess(true, true);

                    GCHelper.PerformFullGC();

                    // If this process is consuming too much memory, stop it.  The process will get restarted by the caller and be ready to go again.
                    // This is to minimize the potential of a memory leak.
                    using (var currentProcess = Process.GetCurrentProcess())
                    {
                        // Breaking out after the item is dequeued ends the run cleanly; the caller
                        // restarts the agent.
                        if (currentProcess.PrivateMemorySize64 > EdaCase.Properties.MaxAgentMemoryRetention)
                        {
                            Log.Warning($"Memory usage of [{currentProcess.PrivateMemorySize64}] has exceeded the allowable limit of {EdaCase.Properties.MaxAgentMemoryRetention}. Stopping this agent to allow other agents to continue.");
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Both are null when the failure happened before the first item was taken, so no
                // attempt is logged then.
                if (queueModel != null && inventoryItem != null)
                {
                    queueModel.LogFailedAttempt(inventoryItem.ProcessQueueItem.Id, e.ToString());
                }
                if (DiskFullException(e))
                {
                    Log.Critical($"Fatal failure in OCR process. Details: {e.ToLogMessage()}");
                    throw;
                }
                // Every other fatal error is wrapped so the caller sees that the process was
                // aborted.
                throw new EdaProcessAbortException("Fatal failure in OCR process", e);
            }
            finally
            {
                UpdateProcess(true);

                var runTime = DateTime.Now.Subtract(_start);
                Log.Info($"Summary: {success:N0} of {total:N0} documents OCR'd with {failure:N0} errors");
                Log.Info("Total size: " +
                         string.Format(new FileSizeFormatProvider(), "{0:fs}", AgentProgress.InputSize));
                Log.Info("Throughput: " + AgentProgress.CalculateThroughput(runTime));
                // Checks the extraction time, not the OCR time, so a zero OCR total would still
                // divide by zero.
                if (totalExtractionTimeTaken.TotalSeconds > 0)
                {
                    Log.Info($"% Extraction (Of Total Time): {totalExtractionTimeTaken.TotalSeconds / totalOcrTimeTaken.TotalSeconds:0%}");
                }

                using (var finalProcess = Process.GetCurrentProcess())
                {
                    Log.Info($"Remaining memory in use:{finalProcess.PrivateMemorySize64,14:N0}");
                }

                if (IsCancelled())
                {
                    Log.Info("OCR session was canceled");
                }
                else
                {
                    Log.Info("OCR session completed");
                }

                //Check if any tasks remain.
                CheckIfNotificationRequired();

                //This indicates that a change has been made to the inventory list. This can be used by the 
                //ListingsTable to determine if the inventory list has been updated.
                var repo = new TimeStampRepository(EdaCase);
                // Updated even after failures, so the inventory list is always treated as possibly
                // changed.
                repo.SetTimeStamp(TimeStampRepository.TimeStampKeys.HACK_Inventory_LastUpdated);
            }
        }

        private void CheckIfNotificationRequired()
        {
            //If there are more processes in the queue, then stop and let the next process take care of notifications.
            // Same queue exists for both process types like ocr and ocr by container
            if (EdaCase.ProcessQueueModel.AnyInQueue(EdaData.Processes.OCR) ||
                EdaCase.ProcessQueueModel.AnyInQueue(EdaData.Processes.OcrContainers))
            {
                return;
            }

            //Check if the process was canceled
            if (IsCancelled())
            {
                return;
            }

            var notificationData = new NotificationData
            {
                Activity = Activities.Ocr,
            };

            //Send notificatons to the owner and anyone on the subscriber list
            SendNotifications(notificationData);
        }

        private bool IsRetriableError(Exception ex)
        {
            // Memory and deadlock errors are caused by load rather than by the file, so the item
            // is worth retrying in another agent.
            return IsMemoryException(ex) || ex.IsSqlDeadLockException();
        }

        public override void UpdateProcess(bool ignoreInterval = false, bool checkMaxAgents = false, string fileName = null, long? fileSize = null, int? retryCount = null)
        {
            // The zero check keeps throughput unchanged until some input has been counted.
            if (AgentProgress.InputSize > 0)
            {
                var elapsed = DateTime.Now.Subtract(_start);
                AgentProgress.Throughput = AgentProgress.InputSize / elapsed.TotalSeconds;
            }
            // fileName, fileSize and retryCount are not passed on to the base method.
            base.UpdateProcess(ignoreInterval, checkMaxAgents);
        }

        private void TooManyAttempts(InventoryItem item)
        {
            //Not the cleanest code, but this works for the few times this appears to happen. 
            var queueItem = EdaCase.ProcessQueueModel.GetQueueItem(item.ProcessQueueItem.Id);
            // Another agent may already have dequeued the item, in which case there is nothing to
            // do.
            if (queueItem == null)
            {
                return;
            }
            Log.Warning($"File {item.Filename} (Id: {item.Id}) has exceeded max OCR attempts of {EdaCase.Properties.MaxAgentAttempts} by Agent:[{AgentUid}]." +
              " This item will be dequeued and marked as a failure.");

            // Reports one fewer than the stored attempt count.
            var exText = $"OCR failed for this file {(queueItem.Attempts - 1)} times.";
            var filePath = item.GetFullPath(EdaCase);

            //Only log the max error. Do not keep the entire history.
            EdaCase.ExceptionsModel.DeleteOcrExceptions(item.Id, false);

            //Regardless, logging and finishing just incase this is updated in the future.
            EdaCase.ExceptionsModel.AddException(new ExceptionItem
            {
                SourceId = item.SourceId,
                AgentInstanceId = AgentInstanceId,
                InventoryId = item.Id,
                Activity = Activity,
                Category = EdaExceptionCategory.Text,
                ExceptionType = EdaExceptionType.MaxAttempts,
                FileRef = filePath,
                Message = exText,
                Detail = queueItem.ErrorMessage,
                ProcSessId = ProcessingSessionId
            });

            //Configure the item to have an ocr status of failure, as this didn't complete last time.
            //This prevents the item from becomimg stuck in an ocr process if it keeps failing.
            EdaCase.InventoryItemModel.SetOcrStatus(item.Id, (byte)OcrStatus.Failed);

            EdaCase.ProcessQueueModel.Dequeue(queueItem.Id);
        }

        private void Configure()
        {
            var cfg = EdaCase.Properties.GetEdaOcrConfiguration();

            try
            {
                Log.Info("Initializing OCR engine");
                _server = new DpsOcrServer(cfg)
                {
                    AgentInstanceId = AgentInstanceId,
                    TempDir = System.IO.Path.Combine(Paths.EdaOcrTempDir, AgentUid.ToSafeWindowsFileName("_"))
                };
                // Progress events from the engine update the process at the normal interval.
                _server.OcrProgress += progress => UpdateProcess(false, false);
                Log.Info("OCR engine initialized. Type: " + cfg.EngineId);
                Log.Info("Auto Deskew: " + cfg.AutoDeskew);
                Log.Info("Auto Rotate: " + cfg.AutoRotate);
                Log.Info("Page Layout: " + cfg.PageLayout);
                Log.Info("Temp directory: " + _server.TempDir.ToString());
                using (var currentProcess = Process.GetCurrentProcess())
                {
                    Log.Info($"Initial process memory in use:{currentProcess.PrivateMemorySize64,14:N0}");
                }
            }
            catch (Exception ex)
            {
                if (cfg.EngineId == EdaOcrConfiguration.OcrEngines.Expervision && IsExpervisionMultiUseException(ex))
                {
                    var message = "Expervision engine in use. The process will now abort.";
                    Log.Critical(message);
                    throw new EdaProcessAbortException(message);
                }
                Log.Critical("Failed to initialize OCR process. Details: " + ex.ToLogMessage());
                throw;
            }
        }

        private bool IsExpervisionMultiUseException(Exception ex)
        {
            // This engine reports being in use by another process as a COM "Out Of Memory"
            // message, matched without regard to case.
            return ex is System.Runtime.InteropServices.COMException && string.Compare(ex.Message, "Out Of Memory", true) == 0;
        }

        public static bool DiskFullException(Exception ex)
        {
            if (ex == null) { return false; }
            // The null check covers only ex; when there is no inner exception, the result depends
            // on how IsDiskFullException handles null.
            return ex.IsDiskFullException() || ex.InnerException.IsDiskFullException() || ex.ToLogMessage().ToLower().Contains("disk full");
        }

        private static bool IsMemoryException(Exception exception)
        {
            var exText = exception.ToLogMessage().ToLower();

            // Matched on lowercased message text, so these checks depend on the wording of the
            // engine and runtime messages.
            return exText.Contains("insufficient memory") ||
                   exText.Contains("insufficient system memory") ||
                   exText.Contains("not enough memory") ||
                   exText.Contains("out of memory") ||                          //Generic exception
                   exText.Contains("outofmemoryexception");                     
        }

        #region IDisposable Support

        public void Dispose()
        {
            if (_server != null)
            {
                _server.Dispose();
                // Setting the field to null makes a repeated Dispose call do nothing.
                _server = null;
            }
        }

        #endregion

    }
}
