/*
 * Drains the email hashing queue in batches. For each batch it loads the items' hash data into a
 * hash batch model, queues each hash, marks earlier hash-error exceptions for deletion, and then
 * dequeues the batch. The next batch is fetched on a background task while the current one is
 * processed. An item that fails gets an exception and stays queued until its attempt count reaches
 * the maximum. If the whole batch fails, unfinished items get exceptions and are dequeued, and
 * both batch models are completed in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVARO.Eda.Models.CaseModels.Metadata;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.EdaData;
using IXVARO.EdaData.Emails;
using IXVARO.EdaData.Queues;
using VELMELIA.Logging;

namespace IXVARO.Eda.Processes.EmailHashing
{
    public class EmailHashingProcessor : AgentProcessorBase
    {
        public override void Execute()
        {
            Log.Info("Processing email hashing queue.");
            // This only checks that unlocked work exists and seeds the session id. The items that
            // are processed come from GetBatch below.
            ProcessQueueItem queueItem = EdaCase.ProcessQueueModel.GetUnlockedQueueItem(IXVARO.EdaData.Processes.EmailHashing);
            if (queueItem == null)
            {
                Log.Info(NoWorkMessage);
                return;
            }

            // The queue item's session is adopted only when no session was given and the case
            // enables sessions. For example, id 0 with sessions enabled takes the item's
            // ProcSessId.
            if (ProcessingSessionId == 0 && EdaCase.Properties.ProcessingSessionsEnabled)
            {
                ProcessingSessionId = queueItem.ProcSessId;
            }
            Log.Info("Processing Session Id: {0}", ProcessingSessionId);
            bool hasError = false;
            
            // currentBatch collects the items to dequeue for the batch under way. queueBatch is
            // initialized here so the catch block can test it even if the first GetBatch throws.
            IList<ProcessQueueItem> currentBatch = new List<ProcessQueueItem>();
            ICollection<ProcessQueueItem> queueBatch = new List<ProcessQueueItem>();
            IProcessQueueModel processQueue = EdaCase.ProcessQueueModel;
            IEmailModel emailModel = EdaCase.EmailModel;
            IEmailHashBatchModel emailHashBatchModel = emailModel.GetEmailHashBatchModel();
            IExceptionsBatchModel exceptionsBatch = EdaCase.ExceptionsModel.GetExceptionsBatchModel(EdaExceptionType.EmailHashError);
            try
            {
                string filedNamesInHash = String.Join(", ", EdaCase.EmailModel.GetHashConfigurationDisplayNames());
                Log.Info($"Field names in the current email hash configuration, in the order they are added to the hash: {filedNamesInHash}");
                int batchSize = EdaCase.Properties.EmailHashingBatchSize;
                queueBatch = processQueue.GetBatch(batchSize, AgentUid, IXVARO.EdaData.Processes.EmailHashing, ProcessingSessionId);
                
                IList<HashItem> hashItems = emailModel.GetHashItems(queueBatch.Select(q => q.InventoryId));

                while (queueBatch.Any())
                {
                    Task<Tuple<ICollection<ProcessQueueItem>, IList<HashItem>>> getNextBatchTask = null;
                    UpdateProcess(true);
                    if (!IsCancelled())
                    {
                        // Fetches the next batch and its hash items while this batch is processed;
                        // the loop's end swaps them into queueBatch and hashItems.
                        getNextBatchTask = Task.Factory.StartNew(() =>
                        {
                            ICollection<ProcessQueueItem> batchNext = processQueue.GetBatch(batchSize, AgentUid, IXVARO.EdaData.Processes.EmailHashing, ProcessingSessionId);
                            IList<HashItem> itemsNext = emailModel.GetHashItems(batchNext.Select(q => q.InventoryId));
                            return new Tuple<ICollection<ProcessQueueItem>, IList<HashItem>>(batchNext, itemsNext);
                        });
                    }

                    // Clearing first limits the model's data to the current batch's hash items.
                    emailHashBatchModel.ClearBatchData();
                    emailHashBatchModel.BatchLoadData(hashItems);
                    foreach (var currentQueueItem in queueBatch)
                    {
                        // The match is by inventory id. If nothing matches, currentHashItem is
                        // null and the Filename access below throws, which sends the item to the
                        // per-item catch.
                        var currentHashItem = hashItems.FirstOrDefault(i => i.Id == currentQueueItem.InventoryId);
                        AgentProgress.DocumentCounter++;
                        // A value of -1 marks the session as unset, so the first item's session id
                        // is taken and later items leave it unchanged.
                        if (emailHashBatchModel.ProcessingSessionId == -1)
                        {
                            emailHashBatchModel.ProcessingSessionId = currentQueueItem.ProcSessId;
                        }
                        try
                        {
                            UpdateProcess(false, false, currentHashItem.Filename, currentHashItem.Size, currentQueueItem.Attempts);
                            emailHashBatchModel.QueueHashToAdd(currentHashItem);
                            // Any earlier hash-error exception for this item is marked for
                            // deletion because the item is now hashed.
                            exceptionsBatch.AddForBatchDelete(currentHashItem.Id);
                            currentBatch.Add(currentQueueItem);
                        }
                        catch (Exception e)
                        {
                            Log.Error($"{$"Email hashing failed for id:[{currentQueueItem.InventoryId}], file: {currentHashItem?.Filename ?? "<current item is null>"}, "}{Environment.NewLine}Error: {e.ToLogMessage()}");
                            // This unmarks the item and deletes its old hash-error exceptions
                            // before adding a fresh one, so the new exception replaces the older
                            // ones.
                            exceptionsBatch.RemoveFromBatchDelete(currentQueueItem.InventoryId);
                            EdaCase.ExceptionsModel.DeleteExceptions(EdaExceptionType.EmailHashError, currentQueueItem.InventoryId);
                            EdaCase.ExceptionsModel.AddQueueException(AgentInstanceId, new List<ProcessQueueItem> { currentQueueItem }, Activities.EmailHashing, EdaExceptionCategory.Normal, EdaExceptionType.EmailHashError, e, ProcessingSessionId);
                            // A failed item that is not added to currentBatch stays queued for
                            // another attempt. For example, with MaxAgentAttempts 3, an item on
                            // attempt 3 is dequeued and one on attempt 2 is kept.
                            if (currentQueueItem.Attempts >= EdaCase.Properties.MaxAgentAttempts)
                            {
                                Log.Info($"The item has exceeded the maximum number of attempts ({EdaCase.Properties.MaxAgentAttempts}) and will be dequeued.");
                                currentBatch.Add(currentQueueItem);
                            }
                        }
                    }
                    Log.Info($"Batch complete: {currentBatch.Count:N0} documents.");
                    // This dequeues the successes and the exhausted failures. Both lists are then
                    // cleared, so the catch block sees nothing left over from a finished batch.
                    processQueue.DequeueAll(currentBatch);
                    currentBatch.Clear();
                    queueBatch.Clear();

                    // A null task means cancellation was seen before the prefetch, so the loop
                    // ends after this batch.
                    if (getNextBatchTask == null) break;
                    getNextBatchTask.Wait();
                    if (getNextBatchTask.IsFaulted)
                        throw new Exception("Failed to get next batch for Email Hashing, Error: " + getNextBatchTask.Exception?.Flatten());
                    // An empty prefetched batch ends the while loop.
                    queueBatch = getNextBatchTask.Result.Item1;
                    hashItems = getNextBatchTask.Result.Item2;
                }
            }
            catch (Exception ex)
            {
                hasError = true;
                Log.Error($"Email hashing failed, Error: {ex.ToLogMessage()}");
                //one or more docs in the batch could not be processed, we couldn't finish a document, or..?
                //for this case we'll log an exception for any of them that didn't get dequeued and remove them from the
                //active queue with the hope that nobody really needs to check them again.
                if (queueBatch.Any())
                {
                    // Only items of the interrupted batch that were not already collected for
                    // dequeue get exceptions. Because both lists are cleared after each dequeue, a
                    // failure while waiting for the prefetch finds queueBatch empty and logs
                    // nothing.
                    IList<ProcessQueueItem> queueItemsToLogExcFor = queueBatch.Except(currentBatch).ToList();
                    if (queueItemsToLogExcFor.Any())
                    {
                        Log.Error($"Logging exceptions for {queueItemsToLogExcFor.Count} items remaining in the batch");
                        EdaCase.ExceptionsModel.AddQueueException(AgentInstanceId, queueItemsToLogExcFor, Activities.EmailHashing, EdaExceptionCategory.Normal, EdaExceptionType.EmailHashError, ex, ProcessingSessionId);
                        processQueue.DequeueAll(queueItemsToLogExcFor);
                    }
                }
            }
            finally
            {
                // leave the progress meter at 100% when we are done
                UpdateProcess(true, false, string.Empty);
                // This is reached even after an error, so whatever both batch models already hold
                // is still completed.
                emailHashBatchModel.Complete();
                exceptionsBatch.Complete();
                UpdateProcess(true, false, string.Empty);
            }
            // After an error, only the failure message above is logged.
            if (!hasError)
                Log.Info(IsCancelled() ? "Email hashing was canceled" : "Email hashing completed");
        }
    }
}
