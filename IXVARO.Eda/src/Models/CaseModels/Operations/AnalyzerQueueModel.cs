using System;
using System.Collections.Generic;
using IXVARO.Analytics.Common.LockFile;
using IXVARO.EdaCommon;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Queues;
using IXVARO.EdaData.Sources;
using IXVARO.EdaRepository;
using IXVARO.EdaRepository.CaseRepos.Operations;
using NearNativeImagingContract.Processing;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    /// <summary>
    /// Model over the analyzer queue for directory and memory extraction items. It keeps each
    /// source's analysis state in step with what is queued.
    /// </summary>
    internal sealed class AnalyzerQueueModel : IAnalyzerQueueModel
    {
        private readonly IAnalyzerQueueItemRepository AnalyzerQueueRepo;
        private readonly IEdaCase EdaCase;

        public AnalyzerQueueModel(IAnalyzerQueueItemRepository analyzerQueueRepository, IEdaCase edaCase)
        {
            AnalyzerQueueRepo = analyzerQueueRepository;
            EdaCase = edaCase;
        }

        /// <summary>
        /// Check to see if the queue is available for reading (AKA is the queue in READY-TO-RUN STATE).
        /// </summary>
        /// <returns>True if the queue is available for reading</returns>
        public bool AnyAvailable(ProcessType processType, int procSessId = 0)
        {
            return AnalyzerQueueRepo.AnyAvailable(processType, procSessId);
        }

        public bool AnyInQueue(ProcessType processType)
        {
            return AnalyzerQueueRepo.AnyItemsInQueue(processType);
        }

        /// <summary>
        /// Remove a specific item from the queue using identification information provided with the
        /// item.
        /// </summary>
        /// <param name="queueItem">Item being dequeued</param>
        public void Dequeue(AnalyzerQueueItem queueItem)
        {
            // A null item is ignored, so callers can pass the result of ReadNext without checking
            // it.
            if (queueItem == null) 
                return;
            // The source's analysis state is synced before the row is removed. The order is kept
            // as shown.
            EdaCase.SourceModel.SyncAnalysisState(new List<int>{queueItem.SourceId});
            AnalyzerQueueRepo.Dequeue(queueItem.Id);
        }

        /// <summary>
        /// Removes an item from the queue and logs the exception information to the UI.
        /// </summary>
        /// <param name="queueItem">Item being dequeued</param>
        /// <param name="inventoryItemFullPath">Full path of the inventory item that owns this queue item</param>
        public void DequeueAndLogException(AnalyzerQueueItem queueItem, 
                                           string inventoryItemFullPath, 
                                           int agentInstanceId,
                                           Exception ex = null)
        {
            if (queueItem == null) 
                    return;
            // When no exception is supplied and the inventory item has none recorded, a generic
            // max-attempts exception is made. Any stored queue error message becomes its inner
            // exception. An explicitly passed exception is always logged, even if the item already
            // has one.
            if (ex == null && !EdaCase.ExceptionsModel.InventoryItemHasException(queueItem.InventoryId))
            {
                // This is a catch all for unknown cracking exceptions.
                var withMax = $"Max attempts of ({EdaCase.Properties.MaxAgentAttempts}) exceeded for this file.";
                ex = !string.IsNullOrWhiteSpace(queueItem.ErrorMessage)
                    ? new Exception(withMax, new Exception(queueItem.ErrorMessage))
                    : new Exception(withMax);
            }

            if (ex != null)
                EdaCase.ExceptionsModel.AddException(new ExceptionItem
                {
                    SourceId = queueItem.SourceId,
                    AgentInstanceId = agentInstanceId,
                    InventoryId = queueItem.InventoryId,
                    Activity = Activities.ItemExtraction,
                    Category = EdaExceptionCategory.Analysis,
                    ExceptionType = EdaExceptionType.Critical,
                    FileRef = inventoryItemFullPath,
                    Message = ex.Message,
                    Detail = ex.ToString(),
                    ProcSessId = queueItem.ProcSessId
                });

            // The item is marked failed and dequeued whether or not an exception was added.
            EdaCase.InventoryItemModel.MarkItemAsFailed(queueItem.InventoryId);
            Dequeue(queueItem);
        }

        public void EnqueueSingle(InventoryItem item, AnalysisProcessState processState, int procSessId)
        {
            var analysisActionType = AnalysisActionType.AnalyzeItem;
            // Only items whose container is their own mail store (and a positive id) are checked
            // for Lotus Notes. Those become TerminateScope instead of a normal analyze action.
            if (item.ContainerId > 0 && item.ContainerId == item.MailStoreId)
                if (EdaCase.InventoryItemModel.IsItemContainedInLotusNotesMailstore(item.Id))
                    analysisActionType = AnalysisActionType.TerminateScope;


            var queueItem = new AnalyzerQueueItem
            {
                InventoryId = item.Id,
                SourceId = item.SourceId,
                Size = item.Size,
                ProcessState = processState,
                AnalysisAction = analysisActionType,
                CfgId = item.ContainerId,
                AdditionalData = string.Empty,
                ProcSessId = procSessId
            };

            AnalyzerQueueRepo.AddItemToQueue(queueItem);
        }

        /// <summary>
        /// This method returns the number of items in the processores's queue that have NOT been
        /// read (previously).
        /// </summary>
        /// <returns>The number of items in the queue NOT read by executor runnables.</returns>
        public int GetCountOfQueuedItems(ProcessType processType)
        {
            return AnalyzerQueueRepo.GetCountOfQueuedItems(processType);
        }

        /// <summary>
        /// This checks the queue to see if the item is in the queue and has a zipped agent's uid
        /// as the owning agent. If so return true.
        /// </summary>
        /// <param name="inventoryId">The inventory id of the queue item we need to check.</param>
        /// <param name="agentUid">The uid of the agent the queue item has as its owner.</param>
        /// <returns>True if the item belongs to the zipped agent.</returns>
        public bool IsAgentStillOwner(int inventoryId, string agentUid)
        {
            return AnalyzerQueueRepo.IsAgentStillOwner(inventoryId, agentUid);
        }

        public void QueueSource(Source source, int procSessId = 0)
        {
            // A positive result means the source is now Processing. Zero or a negative result
            // leaves it Pending.
            var result = AnalyzerQueueRepo.QueueSource(source.Id, procSessId);
            if (result > 0)
            {
                EdaCase.SourceModel.ChangeAnalysisState(source, AnalysisState.Processing);
                return;
            }

            EdaCase.SourceModel.ChangeAnalysisState(source, AnalysisState.Pending);
        }

        /// <summary>
        /// Read the next available item in the queue
        /// </summary>
        /// <param name="agentUid">The agent UID for bookkeeping purposes</param>
        /// <param name="processType">The processType to read from</param>
        /// <param name="procSessId">Optional ProcSessID of the analysis agent</param>
        public AnalyzerQueueItem ReadNext(string agentUid, ProcessType processType, int procSessId)
        {
            return AnalyzerQueueRepo.ReadNext(agentUid, processType, procSessId);
        }

        public void ResetAttempts(int queueItemId, int newAttemptValue, AnalysisProcessState newProcessState)
        {
            AnalyzerQueueRepo.ResetAttempts(queueItemId, newAttemptValue, newProcessState);
        }

        public void UpdateDocumentFor32BitAnalysis(int inventoryId, AnalysisActionType actionType)
        {
            AnalyzerQueueRepo.UpdateDocumentFor32BitAnalysis(inventoryId, actionType);
        }

        public void UpdateErrorMessageOnQueueItem(int queueItemId, string message)
        {
            AnalyzerQueueRepo.UpdateErrorMessageOnQueueItem(queueItemId, message);
        }

        /// <summary>
        /// Validates the queue against the agents that are currently running.
        /// </summary>
        /// <param name="runningAgents">The agents currently running.</param>
        /// <returns>The count reported by the queue validation.</returns>
        public int ValidateQueue(ICollection<string> runningAgents, ProcessType processType)
        {
            return AnalyzerQueueRepo.ValidateQueue(runningAgents, processType);
        }
    }
}
