/*
 * Takes language-identification work from the case's process queue in batches, detects the
 * languages in each item's stored content and records them for the inventory item. Each batch is
 * fetched for this agent and processing session, its items are handled one by one, and those
 * finished or out of attempts are dequeued before the next batch is fetched. Results, status
 * updates and exception deletions go into batch models whose Complete calls run in the finally
 * block, even when the run fails. A failure on one item is logged against it; a failure outside
 * the item loop ends the run and logs the rest of the batch.
 */
using VELMELIA.Logging;
using IXVARO.Dps;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Metadata;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.EdaData;
using IXVARO.EdaData.Contents;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Management;
using IXVARO.EdaData.Queues;
using IXVARO.LanguageRecognition;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IXVARO.Eda.Processes.LanguageIdentification
{
    public sealed class LanguageIdentificationProcessor : AgentProcessorBase
    {
        public override void Execute()
        {
            Log.Info("Processing language identification queue.");

            // A check for any unlocked item; with none, the run ends before any batch model is
            // created.
            ProcessQueueItem unlockedItem = EdaCase.ProcessQueueModel.GetUnlockedQueueItem(IXVARO.EdaData.Processes.LanguageIdentification);

            if (unlockedItem == null)
            {
                Log.Info(NoWorkMessage);
                return;
            }

            // When sessions are enabled and none is set yet, the session comes from that item and
            // is passed to each GetBatch call below.
            if (ProcessingSessionId == 0 && EdaCase.Properties.ProcessingSessionsEnabled)
            {
                ProcessingSessionId = unlockedItem.ProcSessId;
            }

            Log.Info("Processing Session Id: {0}", ProcessingSessionId);

            bool processException = false;

            // Items to dequeue after the current batch; cleared after each batch, so in the outer
            // catch it holds just the current batch's finished items.
            ICollection<ProcessQueueItem> completedItemIds = new List<ProcessQueueItem>();
            // Starts empty so the outer catch can test it even when the failure comes before the
            // first batch is fetched.
            ICollection<ProcessQueueItem> queueItems = new List<ProcessQueueItem>();

            IProcessQueueModel queueModel = EdaCase.ProcessQueueModel;
            IExceptionsBatchModel exceptionsBatchModel = EdaCase.ExceptionsModel.GetExceptionsBatchModel(EdaExceptionType.InventoryLanguageIdentification);
            IInventoryItemLanguageAdder inventoryItemLanguageAdder = EdaCase.InventoryItemLanguageModel.GetLanguageAdder();
            IInventoryItemLanguageIdStatusBatchModel inventoryItemLanguageIdStatusAdder = EdaCase.InventoryItemModel.GetLanguageIdStatusBatchAdder();

            try
            {
                int bytestoAnalyze = GetBytestoAnalyze();
                ILanguageRecognitionProvider languageRecognitionProvider = InitializeLanguageRecognitionProvider(bytestoAnalyze);

                int languageRecognitionBatchSize = EdaCase.Properties.LanguageRecognitionBatchSize;

                queueItems = queueModel.GetBatch(languageRecognitionBatchSize, AgentUid, IXVARO.EdaData.Processes.LanguageIdentification, ProcessingSessionId);

                // Loops until GetBatch returns no items or the agent is cancelled.
                while (queueItems.Any())
                {
                    UpdateProcess(true);

                    if (IsCancelled())
                    {
                        Log.Info("This agent is cancelled.");
                        break;
                    }

                    ICollection<InventoryItemLanguageIdentificationInfo> inventoryItemLanguageIdentificationInfos = EdaCase.InventoryItemModel.GetItemsWithContent(queueItems.Select(q => q.InventoryId));

                    foreach (ProcessQueueItem queueItem in queueItems)
                    {
                        // FirstOrDefault gives null when no content row matched; the null then
                        // throws inside the try below and is handled as a failure of this item.
                        InventoryItemLanguageIdentificationInfo currentInventoryItem = inventoryItemLanguageIdentificationInfos.FirstOrDefault(i => i.Id == queueItem.InventoryId);
                        AgentProgress.DocumentCounter++;

                        try
                        {
                            UpdateProcess(false, false, currentInventoryItem.Filename, currentInventoryItem.Size, queueItem.Attempts);

                            ContentItem content = currentInventoryItem.ContentItem;

                            // An item without content counts as a failure and goes through the
                            // per-item catch.
                            if (content == null)
                            {
                                throw new LangRecognitionException($"Language item ID: {currentInventoryItem.Id} for source ID: {currentInventoryItem.SourceId} does not have content.");
                            }

                            IList<int> languageIds = GetLanguageIds(languageRecognitionProvider, bytestoAnalyze, content);

                            inventoryItemLanguageAdder.QueueLanguagesToAdd(currentInventoryItem.Id, languageIds);

                            inventoryItemLanguageIdStatusAdder.AddForBatchLangIdStatusUpdate(currentInventoryItem.Id, SubProcessStates.Success);

                            // On success, earlier language-identification exceptions for the item
                            // are marked for deletion; the catch below takes the item back out of
                            // that batch.
                            exceptionsBatchModel.AddForBatchDelete(currentInventoryItem.Id);

                            completedItemIds.Add(queueItem);
                        }
                        catch (Exception ex)
                        {
                            Log.Error($"Language Identification failed for id:[{queueItem.InventoryId}], file: {currentInventoryItem?.Filename ?? "<current item is null>"}, {Environment.NewLine}Error: {ex.ToLogMessage()}");

                            // The failure path replaces the item's old exceptions with a new one
                            // and sets the status through UpdateLangIdStatus instead of the batch
                            // add.
                            inventoryItemLanguageIdStatusAdder.UpdateLangIdStatus(queueItem.InventoryId, SubProcessStates.Failure);
                            exceptionsBatchModel.RemoveFromBatchDelete(queueItem.InventoryId);

                            EdaCase.ExceptionsModel.DeleteExceptions(EdaExceptionType.InventoryLanguageIdentification, queueItem.InventoryId);
                            EdaCase.ExceptionsModel.AddQueueException(AgentInstanceId, new[] { queueItem }, Activities.ProcessInventory, EdaExceptionCategory.Unknown, EdaExceptionType.InventoryLanguageIdentification, ex, ProcessingSessionId);

                            // An item under the limit stays in the queue; with a limit of 3, a
                            // failure on attempt 2 leaves it queued and a failure on attempt 3
                            // dequeues it.
                            if (queueItem.Attempts >= EdaCase.Properties.MaxAgentAttempts)
                            {
                                Log.Info($"The item has exceeded the maximum number of attempts ({EdaCase.Properties.MaxAgentAttempts}) and will be dequeued.");
                                completedItemIds.Add(queueItem);
                            }
                        }
                    }

                    Log.Info($"Batch complete: {completedItemIds.Count:N0} documents.");
                    // Just finished or exhausted items leave the queue.
                    queueModel.DequeueAll(completedItemIds);
                    completedItemIds.Clear();

                    queueItems = queueModel.GetBatch(languageRecognitionBatchSize, AgentUid, IXVARO.EdaData.Processes.LanguageIdentification, ProcessingSessionId);
                }
            }
            catch (Exception ex)
            {
                // Marks the run as failed so the completion message at the end is not logged.
                processException = true;
                Log.Error("Language Identification failed, Error: " + ex.ToLogMessage());
                if (queueItems.Any())
                {
                    // Items of the current batch not yet finished get one exception entry and are
                    // removed from the queue.
                    IList<ProcessQueueItem> exceptions = queueItems.Except(completedItemIds).ToList();

                    if (exceptions.Any())
                    {
                        Log.Error($"Logging exceptions for {exceptions.Count} items remaining in the batch.");
                        EdaCase.ExceptionsModel.AddQueueException(AgentInstanceId, exceptions, Activities.ProcessInventory, EdaExceptionCategory.Unknown, EdaExceptionType.InventoryLanguageIdentification, ex, ProcessingSessionId);
                        queueModel.DequeueAll(exceptions);
                    }
                }
            }
            finally
            {
                UpdateProcess(true, false, string.Empty);

                // Each model is completed after a failure or cancellation too, so work queued for
                // items already handled is not left pending.
                exceptionsBatchModel.Complete();
                inventoryItemLanguageIdStatusAdder.Complete();
                inventoryItemLanguageAdder.Complete();

                UpdateProcess(true, false, string.Empty);
            }
            if (!processException)
            {
                Log.Info(IsCancelled() ? "Language identification was canceled." : "Language identification completed.");
            }
        }

        /// <summary>
        /// Uses the configured byte count but falls back to MaxContentSize when it is zero or
        /// larger; with a maximum of 1000, a setting of 0 or 5000 gives 1000 and 400 gives 400.
        /// </summary>
        private int GetBytestoAnalyze()
        {
            int bytestoAnalyze = EdaCase.Properties.LanguageRecognitionBytesToAnalyze;

            if (bytestoAnalyze > EdaCase.Properties.MaxContentSize || bytestoAnalyze == 0)
            {
                bytestoAnalyze = EdaCase.Properties.MaxContentSize;
            }

            return bytestoAnalyze;
        }

        private IList<int> GetLanguageIds(ILanguageRecognitionProvider languageRecognitionProvider, int bytestoAnalyze, ContentItem contentItem)
        {
            // Content kept as a file is handed to the provider by path; other content is read as
            // text limited to bytestoAnalyze. Either way each detected language becomes its
            // integer enum value.
            if (contentItem.FileStorage)
            {
                string directoryPath = contentItem.FilePath(EdaCase.HomeDir);

                // A missing file throws, and the item's catch records it as a failure.
                if (!File.Exists(directoryPath))
                {
                    throw new FileNotFoundException(directoryPath);
                }

                return languageRecognitionProvider.GetLanguagesFromFile(directoryPath).Select(i => (int)i.Language).ToList();
            }

            string content = contentItem.GetTextualContent(EdaCase.HomeDir, bytestoAnalyze, out bool wasUnicode);

            return languageRecognitionProvider.GetLanguagesFromText(content).Select(i => (int)i.Language).ToList();
        }

        /// <summary>
        /// Built once per run and used for every item; its byte limit comes from GetBytestoAnalyze.
        /// </summary>
        private ILanguageRecognitionProvider InitializeLanguageRecognitionProvider(int bytestoAnalyze)
        {
            ILanguageRecognitionProvider languageRecognitionProvider = new LanguageRecognitionProviderFactory().CreateLanguageRecognitionProvider();

            languageRecognitionProvider.BytesToAnalyze = bytestoAnalyze;
            languageRecognitionProvider.DetectCommonLanguagesOnly = EdaCase.Properties.LanguageRecognitionCommonLanguages;

            return languageRecognitionProvider;
        }
    }
}
