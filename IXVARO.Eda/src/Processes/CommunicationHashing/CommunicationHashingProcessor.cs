/*
 * Works through the communication hashing process queue in batches. Each batch pairs the queue
 * items fetched for this agent with their communication records, hashes each record, saves the
 * records and dequeues the items that are done. While one batch is being processed, the next one
 * is fetched on a background task unless the process has been cancelled. A failure on one item is
 * recorded as an exception, and the item stays queued until its attempts reach the case maximum. A
 * failure that escapes a batch records exceptions for the items left in that batch, dequeues them
 * and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.Logging;
using IXVARO.Dps.Hashing;
using IXVARO.Eda.Filters;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.EdaData;
using IXVARO.EdaData.Communication;
using IXVARO.EdaData.Exceptions;
using IXVARO.EdaData.Queues;

namespace IXVARO.Eda.Processes.CommunicationHashing
{
    /// <inheritdoc />
    /// <summary>
    /// A process that's responsible for Md5 / Sha1 hashing communication items
    /// </summary>
    public class CommunicationHashingProcessor : AgentProcessorBase
    {
        /// <summary>
        /// Set in Execute before the first GetBatchOfItems call, because that method and the
        /// background fetch task both read it.
        /// </summary>
        private IProcessQueueModel processQueue;

        public override void Execute()
        {
            var isError = false;

            var exceptionsBatchModel = EdaCase.ExceptionsModel.GetExceptionsBatchModel(EdaExceptionType.CommunicationHashing);
            IList<ProcessQueueItem> processedItems = new List<ProcessQueueItem>();
            ICollection<ProcessQueueItem> items = null;
            ICollection<CommunicationHashingItem> communicationHashingItems = null;
            try
            {
                Log.Info("Processing communication hashing queue.");

                var firstItem = EdaCase.ProcessQueueModel.GetUnlockedQueueItem(IXVARO.EdaData.Processes.CommunicationHashing);
                if (firstItem == null)
                {
                    Log.Info(NoWorkMessage);
                    return;
                }

                // The session of the first unlocked item is adopted only when no session id is set
                // yet and sessions are enabled. It is then passed to every batch fetch and to
                // every save.
                if (ProcessingSessionId == 0 && EdaCase.Properties.ProcessingSessionsEnabled)
                {
                    ProcessingSessionId = firstItem.ProcSessId;
                }

                Log.Info("Processing Session Id: {0}", ProcessingSessionId);

                processQueue = EdaCase.ProcessQueueModel;

                var hashingProvider = new CommunicationHashProvider();
                var deduplicationMethod = EdaCase.Properties.DeduplicationMethod;
                var maxAgentAttempts = EdaCase.Properties.MaxAgentAttempts;
                var batchSize = EdaCase.Properties.CommunicationHashingBatchSize;

                (items, communicationHashingItems) = GetBatchOfItems(batchSize);

                while (items.Any())
                {
                    Task<(ICollection<ProcessQueueItem>, ICollection<CommunicationHashingItem>)> nextBatchTask = null;

                    UpdateProcess(true);

                    // The next batch is prefetched only when the process is not cancelled. A null
                    // task ends the loop after the current batch.
                    if (IsCancelled() == false)
                    {
                        nextBatchTask = Task.Factory.StartNew(() => GetBatchOfItems(batchSize));
                    }

                    foreach (var queueItem in items)
                    {
                        // Records are matched to queue items by inventory id with a linear search.
                        // A queue item with no matching record is still counted and is dequeued
                        // without being hashed.
                        var hashItem = communicationHashingItems.FirstOrDefault(i => i.InventoryId == queueItem.InventoryId);

                        AgentProgress.DocumentCounter++;

                        if (hashItem == null)
                        {
                            Log.Warning($"Communication item not found for Inventory Id: {queueItem.InventoryId}. Skipping item.");
                            processedItems.Add(queueItem);
                            continue;
                        }

                        try
                        {
                            Log.Debug("Processing Inventory Id: {0}, Composite Name: {1}", hashItem.InventoryId, hashItem.CompositeName);

                            UpdateProcess(fileName: hashItem.CompositeName, fileSize: hashItem.Size, retryCount: queueItem.Attempts);

                            hashingProvider.HashCommunicationItem(hashItem);

                            // The deduplication hash is built from the MD5 and SHA-1 values, the
                            // case deduplication method and the custodian id.
                            hashItem.Hash = DeduplicationHashProvider.GetHashValue(hashItem.Md5Hash, hashItem.Sha1Hash,
                                deduplicationMethod, hashItem.CustodianId);

                            // Marks the item's earlier hashing exceptions for deletion, which
                            // happens when the batch model is completed.
                            exceptionsBatchModel.AddForBatchDelete(hashItem.InventoryId);

                            processedItems.Add(queueItem);
                        }
                        catch (Exception ex)
                        {
                            Log.Error($"Communication hashing failed for Inventory Id: {hashItem.InventoryId}, Composite Name: {hashItem.CompositeName} {Environment.NewLine}Error: {ex.ToLogMessage()}");

                            // Takes the item back out of the pending deletion, replaces its old
                            // hashing exceptions with this error, and ties the error to the
                            // processing session.
                            exceptionsBatchModel.RemoveFromBatchDelete(queueItem.InventoryId);

                            EdaCase.ExceptionsModel.DeleteExceptions(EdaExceptionType.CommunicationHashing, queueItem.InventoryId);

                            EdaCase.ExceptionsModel.AddQueueException(AgentInstanceId,
                                new List<ProcessQueueItem> { queueItem },
                                IXVARO.EdaData.Activities.CommunicationHashing,
                                EdaExceptionCategory.DocumentProcessing,
                                EdaExceptionType.CommunicationHashing, ex, ProcessingSessionId);

                            // Below the maximum, the item is left out of processedItems, so it
                            // stays queued for another try. For example, with a maximum of 3, an
                            // item with 2 attempts stays queued and one with 3 is dequeued.
                            if (queueItem.Attempts >= maxAgentAttempts)
                            {
                                Log.Info($"The item has exceeded the maximum number of attempts ({maxAgentAttempts}) and will be dequeued.");

                                processedItems.Add(queueItem);
                            }
                        }
                    }

                    try
                    {
                        // All records of the batch are saved in one call. If the save fails,
                        // clearing processedItems makes the outer handler treat the whole batch as
                        // failed.
                        EdaCase.CommunicationItemModel.UpdateCommunicationHashingItems(communicationHashingItems,
                            ProcessingSessionId);
                    }
                    catch (Exception)
                    {
                        processedItems.Clear();
                        throw;
                    }

                    Log.Info($"Batch complete: {processedItems.Count:N0} items.");

                    processQueue.DequeueAll(processedItems);

                    processedItems.Clear();
                    // Clearing items means that if fetching the next batch fails, the outer
                    // handler finds no leftovers from a batch that was already handled.
                    items.Clear();

                    if (nextBatchTask == null) break;

                    // Blocks until the prefetched batch is ready. A fault during the fetch ends
                    // the run through the outer handler.
                    nextBatchTask.Wait();

                    if (nextBatchTask.IsFaulted)
                    {
                        throw new Exception("Failed to get next batch for Communication Hashing, Error: " + nextBatchTask.Exception?.Flatten());
                    }

                    (items, communicationHashingItems) = nextBatchTask.Result;
                }
            }
            catch (Exception ex)
            {
                isError = true;
                Log.Error("Communication hashing failed, Error: " + ex.ToLogMessage());

                // The failed items are the batch items not recorded as done. items is still null
                // when the failure happens before the first fetch.
                var failedItems = items?.Except(processedItems);
                if (failedItems.IsNullOrEmpty() == false)
                {
                    Log.Error($"Logging exceptions for {failedItems.Count()} items remaining in the batch");

                    EdaCase.ExceptionsModel.AddQueueException(AgentInstanceId, failedItems, IXVARO.EdaData.Activities.CommunicationHashing, EdaExceptionCategory.DocumentProcessing, EdaExceptionType.CommunicationHashing, ex, ProcessingSessionId);

                    processQueue.DequeueAll(failedItems);
                }

                throw;
            }
            finally
            {
                // Runs on every exit, including the early return when there is no work. So the
                // batch of exception deletions is always completed, and the completion message is
                // logged even when nothing was processed.
                UpdateProcess(true, false, string.Empty);

                exceptionsBatchModel.Complete();

                if (isError == false)
                {
                    Log.Info(IsCancelled() ? "Communication hashing was canceled" : "Communication hashing completed");
                }
            }
        }

        /// <summary>
        /// Returns the queue batch together with its communication records, looked up by the
        /// batch's inventory ids. This lets the background task hand both back as one result.
        /// </summary>
        private (ICollection<ProcessQueueItem> items, ICollection<CommunicationHashingItem> communicationHashingItems) GetBatchOfItems(int batchSize)
        {
            var items = processQueue.GetBatch(batchSize, AgentUid, IXVARO.EdaData.Processes.CommunicationHashing, ProcessingSessionId);

            var communicationHashingItems = EdaCase.CommunicationItemModel.GetCommunicationHashingItems(items.Select(q => q.InventoryId));

            return (items, communicationHashingItems);
        }
    }
}
