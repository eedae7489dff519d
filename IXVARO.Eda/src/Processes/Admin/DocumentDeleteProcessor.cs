/*
 * Drains the document delete queue in batches for one processing session, deleting custodians,
 * sources and documents and tallying the results. Execute resets the shared Result, runs
 * ProcessDeletes and logs a summary, and it keeps any exception in LastException for the calling
 * process instead of throwing it. ProcessDeletes fetches batches for this agent and splits each
 * into three groups for the delete methods. Those methods add their DeleteManager results into
 * Result and either dequeue each item or record a failed attempt. Afterwards, counters are
 * resynchronized for the source ids gathered in Result and the session is marked complete.
 */
using IXVARO.EdaData;
using IXVARO.EdaData.Queues;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Eda.Repositories;
using System;
using System.Linq;
using VELMELIA.Logging;
using System.Collections.Generic;

namespace IXVARO.Eda.Processes.Admin
{
    public class DocumentDeleteProcessor : AgentProcessorBase
    {
        /// <summary>
        /// Running total of items fetched across all batches, reported as the initial queued items
        /// in the summary.
        /// </summary>
        private int processed;
        /// <summary>
        /// Accumulates deletion counts, the error count and the source ids to resynchronize; it is
        /// recreated on each Execute call.
        /// </summary>
        private DeleteResult Result { get; set; }

        public override void Execute()
        {
            try
            {
                Result = new DeleteResult();
                ProcessDeletes();
            }
            catch (Exception ex)
            {
                LastException = ex;
            }
            finally
            {
                VELMELIA.Logging.Log.Info("Summary Result");
                VELMELIA.Logging.Log.Info($"...Initial queued items: {processed,10}");
                VELMELIA.Logging.Log.Info($"...Custodians deleted:   {Result.CustodiansDeleted,10}");
                VELMELIA.Logging.Log.Info($"...Sources deleted:      {Result.SourcesDeleted,10}");
                VELMELIA.Logging.Log.Info($"...Documents deleted:    {Result.DocumentsDeleted,10}");
                VELMELIA.Logging.Log.Info($"...Errors encountered:   {Result.Errors,10}");
                VELMELIA.Logging.Log.Info($"DocumentDelete process {(IsCancelled() ? "was canceled" : LastException != null ? "failed" : "completed")}");

                // This runs in the finally block, so the timestamp is set after failed and
                // cancelled runs as well as completed ones.
                new TimeStampRepository(EdaCase).SetTimeStamp(TimeStampRepository.TimeStampKeys.HACK_Inventory_LastUpdated);
            }
        }

        /// <summary>
        /// Deletes custodians one queue item at a time, so one failure does not stop the rest. A
        /// success is dequeued. A failure counts one error; once item.Attempts has reached
        /// MaxAgentAttempts, it marks the item's source delete as failed and drops the item, and
        /// otherwise it records the attempt and leaves the item queued. Example: with a maximum of
        /// 3, an item read with Attempts 3 is dropped and one with 2 is kept.
        /// </summary>
        private void DeleteCustodianItems(IEnumerable<DocumentDeleteQueueItem> queueItems, int procSessId, int agentInstanceId)
        {
            var queue = EdaCase.DocumentDeleteQueueModel;
            var deleter = new DeleteManager(EdaCase);
            foreach (var item in queueItems)
            {
                try
                {
                    Result += deleter.DeleteCustodian(item.CustodianId, procSessId, item.UserName, agentInstanceId);
                    queue.Dequeue(item.Id);
                    // Cancellation is checked only after a successful delete, so a run of failures
                    // continues to the end of the list.
                    if (IsCancelled())
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Result.Errors++;
                    VELMELIA.Logging.Log.Error($"Custodian Id: [{item.CustodianId}] encountered an error. Error: {ex.ToLogMessage(20)}");
                    if (item.Attempts >= EdaCase.Properties.MaxAgentAttempts)
                    {
                        VELMELIA.Logging.Log.Error($"Custodian Id: {item.CustodianId} has exceeded max attempts of {EdaCase.Properties.MaxAgentAttempts}.");
                        EdaCase.SourceModel.FailDeletePending(item.SourceId);
                        queue.Dequeue(item.Id);
                    }
                    else
                    {
                        queue.LogFailedAttempt(item.Id, ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the whole group in one DeleteManager call, so the group is either dequeued
        /// together or handled item by item as failed. An item with both ids goes into both lists,
        /// and the user name comes from the first item, which exists because the caller passes only
        /// non-empty groups. On failure every item counts as an error, so a group of 5 adds 5; each
        /// item is then dropped or kept by its own attempt count, and no source is marked as
        /// failed.
        /// </summary>
        private void DeleteDocumentItems(IEnumerable<DocumentDeleteQueueItem> queueItems, int procSessId, int agentInstanceId)
        {
            var queue = EdaCase.DocumentDeleteQueueModel;
            var curId = 0;
            try
            {
                var inventoryIds = queueItems.Where(i => i.InventoryId > 0).Select(i => i.InventoryId).ToList();
                var documentIds = queueItems.Where(i => i.IxvaroId > 0).Select(i => i.IxvaroId).ToList();
                var deleter = new DeleteManager(EdaCase);
                Result += deleter.DeleteDocuments(inventoryIds, documentIds, procSessId, queueItems.First().UserName, agentInstanceId);
                queue.DequeueAll(queueItems);
            }
            catch (Exception ex)
            {
                Result.Errors += queueItems.Count();
                VELMELIA.Logging.Log.Error($"Delete Id: {curId.ToString()} encountered an error.  Error: {ex.ToLogMessage(20)}");
                foreach (DocumentDeleteQueueItem item in queueItems)
                {
                    if (item.Attempts >= EdaCase.Properties.MaxAgentAttempts)
                    {
                        VELMELIA.Logging.Log.Error($"Delete Id: {curId.ToString()}, InventoryId: {item.InventoryId.ToString()} has exceeded max attempts of {EdaCase.Properties.MaxAgentAttempts.ToString()}.");
                        queue.Dequeue(item.Id);
                    }
                    else
                    {
                        queue.LogFailedAttempt(item.Id, ex.ToString());
                    }

                }
            }
        }

        /// <summary>
        /// Follows the same pattern as DeleteCustodianItems for source items: one delete per item
        /// and a dequeue on success. On failure it either marks the source delete as failed and
        /// drops the item at the attempt limit, or it records the attempt.
        /// </summary>
        private void DeleteSourceItems(IEnumerable<DocumentDeleteQueueItem> queueItems, int procSessId, int agentInstanceId)
        {
            var queue = EdaCase.DocumentDeleteQueueModel;
            var deleter = new DeleteManager(EdaCase);
            foreach (var item in queueItems)
            {
                try
                {
                    Result += deleter.DeleteSource(item.SourceId, procSessId, item.UserName, agentInstanceId);
                    queue.Dequeue(item.Id);
                    if (IsCancelled())
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Result.Errors++;
                    VELMELIA.Logging.Log.Error($"Source Id: [{item.SourceId}] encountered an error. Error: {ex.ToLogMessage(20)}");
                    if (item.Attempts >= EdaCase.Properties.MaxAgentAttempts)
                    {
                        VELMELIA.Logging.Log.Error($"Source Id: {item.SourceId} has exceeded max attempts of {EdaCase.Properties.MaxAgentAttempts}.");
                        EdaCase.SourceModel.FailDeletePending(item.SourceId);
                        queue.Dequeue(item.Id);
                    }
                    else
                    {
                        queue.LogFailedAttempt(item.Id, ex.ToString());
                    }
                }
            }
        }

        private void ProcessDeletes()
        {
            ICollection<DocumentDeleteQueueItem> queueItems = null;
            IDocumentDeleteQueueModel queue = EdaCase.DocumentDeleteQueueModel;
            try
            {
                VELMELIA.Logging.Log.Info("Start processing deletes");

                var batchSize = EdaCase.Properties.DocumentDeleteBatchSize;
                // One unlocked item is read first to find out whether there is any work and to
                // supply a session id.
                var item = queue.GetUnlockedQueueItem();
                if (item == null)
                {
                    VELMELIA.Logging.Log.Info(NoWorkMessage);
                    return;
                }

                // The session id is taken from that item only when none was set and sessions are
                // enabled; otherwise the preset id, or 0, is used to fetch batches.
                if (ProcessingSessionId == 0 && EdaCase.Properties.ProcessingSessionsEnabled)
                {
                    ProcessingSessionId = item.ProcSessId;
                }
                VELMELIA.Logging.Log.Info("Processing Session Id: {0}", ProcessingSessionId);

                // queueItems keeps the last fetched batch so the catch below can record a failed
                // attempt for each of its items; the loop ends when a fetch returns no items.
                while ((queueItems = queue.GetBatch(batchSize, AgentUid, ProcessingSessionId)).Any())
                {
                    UpdateProcess();

                    VELMELIA.Logging.Log.Info($"Processing batch with: {queueItems.Count} items ...");
                    processed += queueItems.Count;

                    // Items are sorted by which ids are set: custodian-only, then source without
                    // document ids, then any item with an inventory or Ixvaro id. Each item lands in
                    // exactly one group.
                    var custodianItems = queueItems.Where(x => x.CustodianId > 0 && x.SourceId == 0 && x.InventoryId == 0 && x.IxvaroId == 0).ToList();
                    // Groups run in the order custodians, sources, documents, with a cancellation
                    // check after each, so a cancel stops both the rest of the batch and the loop.
                    if (custodianItems.Any())
                    {
                        DeleteCustodianItems(custodianItems, ProcessingSessionId, AgentInstanceId);
                    }
                    if (IsCancelled())
                    {
                        VELMELIA.Logging.Log.Info("... cancellation requested");
                        break;
                    }

                    var sourceItems = queueItems.Where(x => x.SourceId > 0 && x.InventoryId == 0 && x.IxvaroId == 0).ToList();
                    if (sourceItems.Any())
                    {
                        DeleteSourceItems(sourceItems, ProcessingSessionId, AgentInstanceId);
                    }
                    if (IsCancelled())
                    {
                        VELMELIA.Logging.Log.Info("... cancellation requested");
                        break;
                    }

                    var documentItems = queueItems.Where(x => x.InventoryId > 0 || x.IxvaroId > 0).ToList();
                    if (documentItems.Any())
                    {
                        DeleteDocumentItems(documentItems, ProcessingSessionId, AgentInstanceId);
                    }
                    if (IsCancelled())
                    {
                        VELMELIA.Logging.Log.Info("... cancellation requested");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every item of the batch in progress gets a failed attempt, including items
                // handled earlier in the same batch.
                if (queueItems != null && queueItems.Any())
                {
                    foreach (var item in queueItems)
                    {
                        queue.LogFailedAttempt(item.Id, ex.ToString());
                    }
                }

                VELMELIA.Logging.Log.Critical($"Fatal error deleting documents. Details: {ex.ToLogMessage(20)}");
                // Wrapping the error in EdaProcessAbortException sends it to Execute's catch,
                // which stores it in LastException.
                throw new EdaProcessAbortException("Fatal error deleting documents", ex);
            }
            finally
            {
                // The finally block also runs on the no-work return and after a fatal error, so in
                // every case counters are synced and the session is marked complete.
                SynchronizeCounters(Result.SourceIdsToSynchronize);

                EdaCase.ProcessingSessionModel.MarkComplete(ProcessingSessionId);

                VELMELIA.Logging.Log.Info("Finished processing deletes");
            }
        }

        /// <summary>
        /// Does nothing for an empty list; otherwise it recomputes six kinds of source counters for
        /// the given ids in a fixed order.
        /// </summary>
        private void SynchronizeCounters(IEnumerable<int> sourceIds)
        {
            if (!sourceIds.Any()) return;

            VELMELIA.Logging.Log.Info($"Synchronizing counters for source IDs: { string.Join(",", sourceIds) }");
            var source = EdaCase.SourceModel;
            source.SynchronizeInventoryCounters(sourceIds);
            source.SynchronizeAnalysisCounters(sourceIds);
            source.SynchronizeDuplicateCounters(sourceIds);
            source.SynchronizeFilterCounters(sourceIds);
            source.SynchronizeExceptionCounters(sourceIds);
            source.SynchronizeExportCounters(sourceIds);
        }
    }
}
