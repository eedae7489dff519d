/*
 * Declares the contract for the per-process work queue, where Processes is an alias for
 * IXVARO.EdaData.Processes. Inventory ids are enqueued for a process, optionally tied to a
 * container, claimed in batches by an agent, then dequeued, unlocked, retried or reset. The
 * contract also covers queuing items for external case population, reporting counts, and checking
 * whether file extraction or OCR is queued for an item.
 */
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Queues;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    using Processes = IXVARO.EdaData.Processes;

    public interface IProcessQueueModel
    {
        bool AnyAvailable(Processes process, int procSessId = 0);
        bool AnyInQueue();
        bool AnyInQueue(Processes process);
        void ClearOcrQueue();
        void ClearQueue();
        void Dequeue(int id);
        void DequeueAll(IEnumerable<ProcessQueueItem> items);
        void DequeueAll(Processes process, int cfgId);
        void Enqueue(IEnumerable<int> inventoryIds, Processes process, int procSessId);
        void EnqueueContainerItems(IEnumerable<int> inventoryIds, Processes process, int containerId, int procSessId);
        int EnqueueSingle(int inventoryId, Processes process, int procSessId);
        int EnqueueSingleContainerItem(int inventoryId, Processes process, int containerId, int procSessId);
        ICollection<ProcessQueueItem> GetBatch(int batchSize, string agentUid, Processes process, int procSessId, int? cfgId = null);
        /// <summary>
        /// Same as the overload above but also reports through the newContainerClaimed out
        /// parameter; this line also declares the argument-free GetCountOfQueuedItems.
        /// </summary>
        ICollection<ProcessQueueItem> GetBatch(int batchSize, string agentUid, Processes process, int procSessId, out bool newContainerClaimed, int? cfgId = null);        int GetCountOfQueuedItems();
        int GetCountOfQueuedItems(Processes process);
        /// <summary>
        /// validateActivity has no default and must always be passed.
        /// </summary>
        int GetFirstPendingExternalPopulationExportId(Processes process, bool validateActivity);
        int GetInProgressCount();
        /// <summary>
        /// Gets the specified process queue item given its id.
        /// </summary>
        ProcessQueueItem GetQueueItem(int processQueueItemId);
        ProcessQueueItem GetUnlockedQueueItem(Processes process);
        bool IsFileExtractionQueued(int inventoryItemId);
        bool IsOCRQueued(int inventoryItemId);
        IEnumerable<InventoryItem> IterateQueueItems(string agentUid, Processes process, int procSessId);
        void LogFailedAttempt(int id, string message);
        void QueueEmailsForRehashing();
        int QueueForExternalCasePopulation(int exportId, Processes process, int procSessId);
        /// <summary>
        /// toValue defaults to 0 when omitted.
        /// </summary>
        void ResetAttempts(int id, int toValue = 0);
        void Unlock(int id);
        int ValidateQueue(Activities activity, IEnumerable<string> runningAgents);
    }
}
