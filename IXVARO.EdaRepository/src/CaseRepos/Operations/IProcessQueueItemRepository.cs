/*
 * Declares a work queue of inventory items tagged with a Processes value, a container id and a
 * processing session id. Items are enqueued singly or in bulk and taken in batches or one at a
 * time by agent id. They are then removed, unlocked, logged as failed or reset by queue item id.
 * The two GetBatch overloads differ only by an out flag named newContainerClaimed, and cfgId is
 * optional on both.
 */
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Queues;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    public interface IProcessQueueItemRepository
    {
        bool AnyAvailable(Processes process, int procSessId);
        bool AnyInQueue();
        void ClearOcrQueue();
        void ClearQueue();
        void Dequeue(int id);
        void DequeueAll(IEnumerable<ProcessQueueItem> items);
        /// <summary>
        /// Takes a process and a cfgId, the same id that GetBatch accepts optionally.
        /// </summary>
        void DequeueAll(Processes process, int cfgId);
        int Enqueue(IEnumerable<int> inventoryIds, Processes process, int containerId, int procSessId);
        int EnqueueSingle(int inventoryId, Processes process, int containerId, int procSessId);
        ICollection<ProcessQueueItem> GetBatch(int batchSize, string agentUid, Processes process, int procSessId, int? cfgId = null);
        ICollection<ProcessQueueItem> GetBatch(int batchSize, string agentUid, Processes process, int procSessId, out bool newContainerClaimed, int? cfgId = null);
        int GetCountOfQueuedItems();
        int GetCountOfQueuedItems(Processes process);
        /// <summary>
        /// Pairs with QueueForExternalCasePopulation: that member takes an export id, and this one
        /// returns an export id for the given process.
        /// </summary>
        int GetFirstPendingExternalPopulationExportId(Processes process, bool validateActivity);
        ProcessQueueItem GetFirstPendingQueueItem(string agentUid, Processes process, int procSessId);
        int GetInProgressCount();
        ProcessQueueItem GetQueueItem(int processQueueItemId);
        ProcessQueueItem GetUnlockedQueueItem(Processes process);
        bool IsFileExtractionQueued(int inventoryItemId);
        bool IsOCRQueued(int inventoryItemId);
        bool AnyInQueue(Processes process);
        void LogFailedAttempt(int id, string message);
        void QueueEmailsForRehashing();
        int QueueForExternalCasePopulation(int exportId, Processes process, int procSessId);
        void ResetAttempts(int id, int toValue = 0);
        void Unlock(int id);
        int ValidateQueue(Processes process, IEnumerable<string> runningAgents);
    }
}
