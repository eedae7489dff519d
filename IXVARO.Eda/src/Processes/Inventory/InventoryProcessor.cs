namespace IXVARO.Eda.Processes.Inventory
{
    using System;
    using System.Diagnostics;
    using System.Threading.Tasks;

    using IXVARO.EdaData;
    using IXVARO.EdaData.Queues;
    using IXVARO.EdaData.Sources;
    using IXVARO.FileIdentification;
    using IXVARO.Eda.Models.CaseModels.Operations;
    using IXVARO.Eda.Processes.Inventory.Crawlers;

    using VELMELIA.Logging;
    using VELMELIA.GenUtils.Extensions;

    /// <summary>
    /// The service responsible for general inventorying
    /// </summary>
    public class InventoryProcessor : AgentProcessorBase
    {
        /// <summary>
        /// The interface that provides functionality for detecting file types, mime types, and extractions
        /// </summary>
        private IFileIdentificationProvider _fileTypeProvider;

        #region Execute

        /// <summary>
        /// Performs the processor actions. This method is called when the agent manager process is started.
        /// </summary>
        public override void Execute()
        {
            _fileTypeProvider = FileIdentificationFactory.CreateFileIdentificationProvider();

            IInventoryQueueModel inventoryQueue = EdaCase.InventoryQueueModel;

            string currentSource = "[Unknown]";
            try
            {
                Log.Info("Processing inventory queue.");

                Log.Info("Processing Session Id: {0}", ProcessingSessionId);

                foreach (InventoryQueueItem queueItem in inventoryQueue.IterateQueueItems(AgentUid, ProcessingSessionId))
                {
                    if (queueItem.ProcSessId != ProcessingSessionId)
                    {
                        ProcessingSessionId = queueItem.ProcSessId;

                        Log.Info("Processing Session Id: {0}", ProcessingSessionId);
                    }

                    UpdateProcess();

                    if (IsCancelled())
                    {
                        // if the service is shutting down, let's not count the interrupted inventory attempt.
                        inventoryQueue.ResetAttempts(queueItem.SourceId);
                        return;
                    }

                    // get the source
                    Source source = EdaCase.SourceModel.GetSource(queueItem.SourceId);
                    currentSource = String.Format("\"{0}\", (Id: {1})", source.Label, source.Id);

                    // set the source to inventory
                    EdaCase.SourceModel.SetSourceStates(new[] { source.Id }, source.AnalysisState, SourceState.CurrentlyInQueue, InventoryState.InProgress);
                    source.InventoryState = InventoryState.InProgress;
                    source.SourceState = SourceState.CurrentlyInQueue;
                    
                    if (queueItem.Attempts > EdaCase.Properties.MaxAgentAttempts)
                    {
                        TooManyAttempts(queueItem, source);

                        source.InventoryState = InventoryState.Aborted;

                        FinalizeSource(source);
                    }
                    else
                    {
                        try
                        {
                            Stopwatch elapsedTimer = Stopwatch.StartNew();

                            string inventoryMode = queueItem.PreviousProcessState == (int)ProcessState.Queued ? "starting" : "resuming";
                            Log.Info("Inventory " + inventoryMode + " on source: " + currentSource + ", Type: " + source.Type.GetDescription());

                            // are we using the inventory turbo import job? check the setting name and value
                            bool isTurboImportProcessing = EdaCase.Properties.IsTurboImportProcessing && source.Type == SourceType.Folder;
                            CrawlOutputHandler callback = new CrawlOutputHandler(
                                this,
                                AgentInstanceId,
                                source.Id,
                                source.InventoryCstdnId,
                                ProcessingSessionId,
                                _fileTypeProvider,
                                isTurboImportProcessing,
                                source.ExcludedFoldersList);

                            if (source.Type == SourceType.Files)
                            {
                                var looseFileCrawler = new LooseFileCrawler();
                                looseFileCrawler.Start(source.Input, callback);
                            }
                            else
                            {
                                var directoryCrawler = new DirectoryCrawler();
                                directoryCrawler.Start(source.Input, callback);

                            }

                            if (IsCancelled())
                            {
                                // if the service is shutting down, let's not count the interrupted inventory attempt.
                                inventoryQueue.ResetAttempts(source.Id);
                                return;
                            }

                            // finish up bookkeeping for the source and analysis
                            source.InventoryState = InventoryState.Inventoried;
                            FinalizeSource(source);
                            inventoryQueue.RemoveFromQueue(queueItem.SourceId);

                            elapsedTimer.Stop();
                            Log.Info("Source " + source.Label + " Complete. Files: " + source.Inventoried.ToString("N0") + " Elapsed: " + elapsedTimer.Elapsed + " ");
                            if (source.Inventoried > 0)
                                Log.Info("Avg Insert Time: " + (callback.TotalWriteTime.Milliseconds / source.Inventoried).ToString("N0") + " ms");

                            Log.Info("Total Size: " + source.InventorySize);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(
                                "Inventory was aborted while inventorying source: " + currentSource + ". Details: " +
                                ex.ToLogMessage());

                            inventoryQueue.LogFailedAttempt(source.Id, ex.ToString());

                            throw new EdaProcessAbortException("Inventory failed for source: " + currentSource, ex);
                        }

                    }
                }
            }
            finally
            {
                // clear the process
                UpdateProcess(true, false);
                Log.Info("Inventory session was " + (IsCancelled() ? "canceled" : "completed"));
            }
        }

        /// <summary>
        /// Runs through all the final steps on a source before all the inventory information can be used by other processors.
        /// </summary>
        /// <param name="source">The source to synchronize inventory information for.</param>
        /// <remarks>
        /// This method has been moved to its own thread and supports updating the inventory agent process during long running
        /// operations.
        /// </remarks>
        private void FinalizeSource(Source source)
        {
            Stopwatch elapsed = Stopwatch.StartNew();

            Log.Info("Finalizing source " + source.Label + ".");
            var t = Task.Factory.StartNew(() =>
            {
                Stopwatch finalizeTime = Stopwatch.StartNew();

                // change the states
                EdaCase.SourceModel.ChangeInventoryState(source, source.InventoryState);
                Log.Info("Inventory state set to " + source.InventoryState + ". Elapsed: " + finalizeTime.Elapsed);

                finalizeTime.Restart();
                // synchronize all of the inventory counts into source properties and set the states
                EdaCase.SourceModel.SynchronizeInventoryCounters(source.Id);

                Log.Info("Synchronized inventory counters. Elapsed: " + finalizeTime.Elapsed.ToString());

                // get the inventory results so we can push them out to all listeners
                var currentSource = EdaCase.SourceModel.GetSource(source.Id);
                if (currentSource != null)
                {
                    source.Inventoried = currentSource.Inventoried;
                    source.InventorySize = currentSource.InventorySize;
                }

                finalizeTime.Restart();
                // queue the source for analysis
                EdaCase.AnalyzerQueue.QueueSource(source, ProcessingSessionId);

                Log.Info("Source successfully queued for analysis. (" + source.Inventoried.ToString("N0") + " items) Elapsed: " +
                         finalizeTime.Elapsed + ".");
            });

            while (!t.Wait(3000))
            {
                // we need to update the process during finalization to prevent orphaning of the process.
                UpdateProcess(false, false);
            }

            if (t.IsFaulted)
                throw t.Exception.Flatten();

            Log.Info("Source finalization complete. Elapsed: " + elapsed.Elapsed.ToString());
        }

        #endregion

        #region Private Methods

        private void TooManyAttempts(InventoryQueueItem inventoryQueueItem, Source source)
        {
            if (source == null) return;

            try
            {
                Log.Error("Source " + source.Label + " (Id: " + source.Id + ") has exceeded max inventory attempts of " +
                          EdaCase.Properties.MaxAgentAttempts + ". This item will be dequeued and have its state set to 'Aborted'.");


                string message = string.Format("Inventory process for source {0} failed {1} times.", source.Label, EdaCase.Properties.MaxAgentAttempts.ToString());
                EdaCase.ExceptionsModel.AddInventoryException(source.Id, AgentInstanceId,
                    EdaExceptionCategory.Inventory,
                    EdaExceptionType.MaxAttempts,
                    String.Format("{0} ({1})", source.Label, source.Id.ToString()),
                    message,
                    inventoryQueueItem.ErrorMessage,
                    ProcessingSessionId);
            }
            finally
            {
                EdaCase.InventoryQueueModel.RemoveFromQueue(source.Id);
            }
        }

        #endregion
    }
}
