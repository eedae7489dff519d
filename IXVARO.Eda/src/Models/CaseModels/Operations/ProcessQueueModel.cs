using System.Collections.Generic;
using System.Linq;
using IXVARO.EdaData;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Queues;
using IXVARO.EdaRepository.CaseRepos.Operations;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    using Processes = IXVARO.EdaData.Processes;

    /// <summary>
    /// Case-scoped process queue; routes items in Lotus Notes mailstores to their own processes and
    /// flags the case when work is queued.
    /// </summary>
    sealed class ProcessQueueModel : IProcessQueueModel
    {
        readonly IEdaCase EdaCase;
        private readonly IProcessQueueItemRepository ProcessQueueRepo;

        internal ProcessQueueModel(IProcessQueueItemRepository processQueueItemRepository, IEdaCase edaCase)
        {
            ProcessQueueRepo = processQueueItemRepository;
            EdaCase = edaCase;
        }

        #region Methods

        /// <summary>
        /// Determines whether there are any queue items that are available for processing
        /// </summary>
        /// <param name="process"></param>
        /// <param name="procSessId"></param>
        /// <returns></returns>
        public bool AnyAvailable(Processes process, int procSessId = 0)
        {
            return ProcessQueueRepo.AnyAvailable(process, procSessId);
        }

        /// <summary>
        /// Determines whether this instance any in queue.
        /// </summary>
        /// <returns></returns>
        public bool AnyInQueue()
        {
            return ProcessQueueRepo.AnyInQueue();
        }

        /// <summary>
        /// Determines whether this instance [any in queue] the specified process.
        /// </summary>
        /// <param name="process">The process.</param>
        /// <returns></returns>
        public bool AnyInQueue(Processes process)
        {
            return ProcessQueueRepo.AnyInQueue(process);
        }

        /// <summary>
        /// Clears any OCR queued items from the process queue.
        /// </summary>
        public void ClearOcrQueue()
        {
            ProcessQueueRepo.ClearOcrQueue();
        }

        /// <summary>
        /// Clears the entire queue of all items.
        /// </summary>
        public void ClearQueue()
        {
            ProcessQueueRepo.ClearQueue();
        }

        /// <summary>
        /// Dequeues the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        public void Dequeue(int id)
        {
            ProcessQueueRepo.Dequeue(id);
        }

        /// <summary>
        /// Dequeues all.
        /// </summary>
        /// <param name="items">The items.</param>
        public void DequeueAll(IEnumerable<ProcessQueueItem> items)
        {
            ProcessQueueRepo.DequeueAll(items);
        }

        /// <summary>
        /// Dequeues all the queue items for a particular type of process and config
        /// </summary>
        /// <param name="process">The process.</param>
        /// <param name="cfgId">The CFG id.</param>
        public void DequeueAll(Processes process, int cfgId)
        {
            ProcessQueueRepo.DequeueAll(process, cfgId);
        }

        /// <summary>
        /// Enqueues all the specified inventory IDs to the process queue.
        /// </summary>
        /// <param name="inventoryIds">The inventory identifiers.</param>
        /// <param name="process">The process.</param>
        /// <param name="procSessId">The proc sess unique identifier.</param>
        /// <remarks>Warning! Passing in a really large list of inventoryIds will probably not go too well.
        /// I foresee that we will need to implement a bulk insert into the processqueue for very large
        /// numbers of inventoryIds</remarks>
        public void Enqueue(IEnumerable<int> inventoryIds, Processes process, int procSessId)
        {
            EnqueueContainerItems(inventoryIds, process, 0, procSessId);
        }

        /// <summary>
        /// Enqueues all the specified inventory IDs to the process queue.
        /// </summary>
        /// <param name="inventoryIds">The inventory identifiers.</param>
        /// <param name="process">The process.</param>
        /// <param name="containerId">The container id.</param>
        /// <param name="procSessId">The proc sess unique identifier.</param>
        /// <remarks>Warning! Passing in a really large list of inventoryIds will probably not go too well.
        /// I foresee that we will need to implement a bulk insert into the processqueue for very large
        /// numbers of inventoryIds</remarks>
        public void EnqueueContainerItems(IEnumerable<int> inventoryIds, Processes process, int containerId, int procSessId)
        {
            // An empty list returns early, so First() below never throws and nothing is marked as
            // pending.
            if (!inventoryIds.Any())
                return;

            // Only the first id is checked, so the whole batch takes that item's process; mixed
            // batches must be split by the caller.
            process = CheckForSpecialContainerProcessing(inventoryIds.First(), process);

            // Work pending is set only when the repository reports at least one row queued.
            if (ProcessQueueRepo.Enqueue(inventoryIds, process, containerId, procSessId) > 0)
                EdaCase.EdaEnvironment.CaseListings.SetWorkPendingState(EdaCase, true); //Only set 'work pending' state in case list if there's been actual queueing of work that's pending
        }

        /// <summary>
        /// Enqueues the specified inventory ID to the process queue.
        /// </summary>
        /// <param name="inventoryId">The inventory identifier.</param>
        /// <param name="process">The process.</param>
        /// <param name="procSessId">The proc sess unique identifier.</param>
        public int EnqueueSingle(int inventoryId, Processes process, int procSessId)
        {
            return EnqueueSingleContainerItem(inventoryId, process, 0, procSessId);
        }

        /// <summary>
        /// Enqueues the specified inventory ID to the process queue.
        /// </summary>
        /// <param name="inventoryId">The inventory identifier.</param>
        /// <param name="process">The process.</param>
        /// <param name="containerId">The container id.</param>
        /// <param name="procSessId">The proc sess unique identifier.</param>
        public int EnqueueSingleContainerItem(int inventoryId, Processes process, int containerId, int procSessId)
        {
            // Extraction or indexing of an item inside a Lotus Notes mailstore is switched to the
            // matching Nsf process before queuing.
            process = CheckForSpecialContainerProcessing(inventoryId, process);

            int ret = ProcessQueueRepo.EnqueueSingle(inventoryId, process, containerId, procSessId);
            if (ret > 0)
                EdaCase.EdaEnvironment.CaseListings.SetWorkPendingState(EdaCase, true); //Only set 'work pending' state in case list if there's been actual queueing of work that's pending

            // The repository result is returned unchanged; 0 or less means nothing was queued.
            return ret;
        }

        /// <summary>
        /// Return any number of unlocked inventory items from the queue that match the procesing requested
        /// </summary>
        /// <param name="batchSize"></param>
        /// <param name="agentUid"></param>
        /// <param name="process"></param>
        /// <param name="procSessId"></param>
        /// <param name="cfgId"></param>
        /// <returns></returns>
        public ICollection<ProcessQueueItem> GetBatch(int batchSize, string agentUid, Processes process, int procSessId, int? cfgId = null)
        {
            return ProcessQueueRepo.GetBatch(batchSize, agentUid, process, procSessId, cfgId);
        }

        /// <summary>
        /// Return any number of unlocked inventory items from the queue that match the procesing requested
        /// </summary>
        /// <param name="batchSize"></param>
        /// <param name="agentUid"></param>
        /// <param name="process"></param>
        /// <param name="procSessId"></param>
        /// <param name="newContainerClaimed">Whether or not the GetBatch operation claimed a new container</param>
        /// <param name="cfgId"></param>
        /// <returns></returns>
        public ICollection<ProcessQueueItem> GetBatch(int batchSize, string agentUid, Processes process, int procSessId, out bool newContainerClaimed, int? cfgId = null)
        {
            return ProcessQueueRepo.GetBatch(batchSize, agentUid, process, procSessId, out newContainerClaimed, cfgId);
        }

        /// <summary>
        /// Gets how many items are in the queue across all process and activities.
        /// </summary>
        /// <returns></returns>
        public int GetCountOfQueuedItems()
        {
            return ProcessQueueRepo.GetCountOfQueuedItems();
        }

        /// <summary>
        /// Gets the count of queued items for a particular process.
        /// </summary>
        /// <param name="process">The process.</param>
        /// <returns></returns>
        public int GetCountOfQueuedItems(Processes process)
        {
            return ProcessQueueRepo.GetCountOfQueuedItems(process);
        }

        /// <summary>
        /// Get the Export Id of the first queued item of type ExternalCasePopulation
        /// </summary>
        public int GetFirstPendingExternalPopulationExportId(Processes process, bool validateActivity)
        {
            return ProcessQueueRepo.GetFirstPendingExternalPopulationExportId(process, validateActivity);
        }

        /// <summary>
        /// Gets the quentity of items in the in-progress folder.
        /// </summary>
        /// <returns></returns>
        public int GetInProgressCount()
        {
            return ProcessQueueRepo.GetInProgressCount();
        }

        public ProcessQueueItem GetQueueItem(int processQueueItemId)
        {
            return ProcessQueueRepo.GetQueueItem(processQueueItemId);
        }

        /// <summary>
        /// Returns first unlocked inventory item.
        /// </summary>
        /// <returns></returns>
        public ProcessQueueItem GetUnlockedQueueItem(Processes process)
        {
            return ProcessQueueRepo.GetUnlockedQueueItem(process);
        }

        public bool IsFileExtractionQueued(int inventoryItemId)
        {
            return ProcessQueueRepo.IsFileExtractionQueued(inventoryItemId);
        }

        public bool IsOCRQueued(int inventoryItemId)
        {
            return ProcessQueueRepo.IsOCRQueued(inventoryItemId);
        }

        /// <summary>
        /// Returns an enumerable collection of queue items
        /// </summary>
        /// <param name="agentUid"></param>
        /// <param name="process"></param>
        /// <param name="procSessId"></param>
        /// <returns></returns>
        public IEnumerable<InventoryItem> IterateQueueItems(string agentUid, Processes process, int procSessId)
        {
            // "Lookahead" caches for basic item data
            IDictionary<int, string> directoryPathCache = new Dictionary<int, string>();

            while (true)
            {
                var queueItem = ProcessQueueRepo.GetFirstPendingQueueItem(agentUid, process, procSessId);
                if (queueItem == null)
                    yield break;

                // The inventory item is looked up by the queue item's inventory id, not by its
                // queue id.
                var inventoryItem = EdaCase.InventoryItemModel.GetInventoryItem(queueItem.InventoryId);

                //Add directory path to item in case it's only partially prepared
                if (inventoryItem != null)
                    SetInventoryItemFullPath(inventoryItem, directoryPathCache);

                if (inventoryItem == null)
                    Dequeue(queueItem.Id);
                else
                {
                    // The queue item is attached so the consumer can reach its queue data when
                    // dequeuing or logging failures.
                    inventoryItem.ProcessQueueItem = queueItem; //Bind queue parameters to inventory item
                    yield return inventoryItem;
                }
            }
        }

        /// <summary>
        /// Logs an item as failed, updates its count, and increments its attempts.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="message">Logged message</param>
        public void LogFailedAttempt(int id, string message)
        {
            ProcessQueueRepo.LogFailedAttempt(id, message);
        }

        /// <summary>
        /// Checks all emails for items that need to be rehashed and adds them to the process queue for hashing.
        /// </summary>
        public void QueueEmailsForRehashing()
        {
            ProcessQueueRepo.QueueEmailsForRehashing();
        }

        /// <summary>
        /// Adds the ExternalCasePopulation activity to the process queue
        /// </summary>
        /// <param name="exportId">The export id.</param>
        /// <param name="process">The process.</param>
        /// <param name="procSessId">The proc sess unique identifier.</param>
        /// <returns>Count of items queued</returns>
        public int QueueForExternalCasePopulation(int exportId, Processes process, int procSessId)
        {
            return ProcessQueueRepo.QueueForExternalCasePopulation(exportId, process, procSessId);
        }

        /// <summary>
        /// Resets the attempts.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="toValue">To value.</param>
        public void ResetAttempts(int id, int toValue = 0)
        {
            ProcessQueueRepo.ResetAttempts(id, toValue);
        }

        /// <summary>
        /// Unlocks an in-progress inventory id from the queue.
        /// </summary>
        /// <param name="id">The inventory id.</param>
        public void Unlock(int id)
        {
            ProcessQueueRepo.Unlock(id);
        }

        /// <summary>
        /// Validates the state of the process queue to ensure that it is correct.
        /// </summary>
        /// <param name="activity">The activity.</param>
        /// <param name="runningAgents">The running agents.</param>
        /// <returns></returns>
        public int ValidateQueue(Activities activity, IEnumerable<string> runningAgents)
        {
            var process = activity.ToProcess();
            // The activity is mapped to its process before the queue is checked against the
            // running agents.
            return ProcessQueueRepo.ValidateQueue(process, runningAgents);
        }
        #endregion Methods

        #region Local Utilities

        /// <summary>
        /// Only Extraction and Indexing are ever remapped; every other process passes through
        /// unchanged.
        /// </summary>
        private Processes CheckForSpecialContainerProcessing(int inventoryId, Processes process)
        {
            if (process == Processes.FileExtraction && EdaCase.InventoryItemModel.IsItemContainedInLotusNotesMailstore(inventoryId))
                process = Processes.NsfMessageProcessing;
            else if (process == Processes.Indexing && EdaCase.InventoryItemModel.IsItemContainedInLotusNotesMailstore(inventoryId))
                process = Processes.NsfIndexing;

            return process;
        }

        #endregion

        /// <summary>
        /// Paths are cached by directory id, so a directory path changed during iteration is not
        /// picked up.
        /// </summary>
        private void SetInventoryItemFullPath(InventoryItem item, IDictionary<int,string> directoryPathCache)
        {
            var directoryId = item.DirectoryId;
            string directoryPath;
            if (!directoryPathCache.TryGetValue(directoryId, out directoryPath))
            {
                // The directory entry is used without a null check, so a missing directory entry
                // throws here.
                directoryPath = EdaCase.DirectoryEntryModel.GetDirectoryEntry(directoryId).Path;
                directoryPathCache[directoryId] = directoryPath;
            }

            item.SetFullPath(directoryPath);
        }
    }
}
