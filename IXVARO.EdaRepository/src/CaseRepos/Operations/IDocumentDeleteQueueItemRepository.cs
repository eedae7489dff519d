using IXVARO.EdaData;
using IXVARO.EdaData.Queues;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    /// <summary>
    /// Delete queue shared by the running delete agents. Sources, custodians, documents and IXVARO
    /// documents are each enqueued through their own method. Items are locked by agent, and
    /// ValidateQueue should run once the queue has been cleared.
    /// </summary>
    public interface IDocumentDeleteQueueItemRepository
    {
        /// <summary>
        /// Obtains all queue items that are still queued and not actively processing and sees if any are available based
        /// on what is in the queue.
        /// </summary>
        /// <param name="procSessId">Process session id to filter deletes to.</param>
        /// <returns>True if any delete process can pull a new item from the queue, false otherwise.</returns>
        bool AnyAvailable(int procSessId);

        /// <summary>
        /// Reports whether the delete queue holds any item at all, whatever its process session or
        /// lock state.
        /// </summary>
        bool AnyInQueue();

        /// <summary>
        /// Removes the delete queue item with the given ID.
        /// </summary>
        void Dequeue(int id);

        /// <summary>
        /// Dequeues all items that match the inventory ids in the collection passed in.
        /// </summary>
        /// <param name="items">Collection of items that match the values that we want to dequeue.</param>
        void DequeueAll(IEnumerable<DocumentDeleteQueueItem> items);

        /// <summary>
        /// Adds custodians to the queue that will be deleted. Call ValidateQueue after this once the queue is cleared out.
        /// </summary>
        /// <param name="custodianIds">custodian ids to add for delete.</param>
        int EnqueueCustodians(IEnumerable<int> custodianIds, string userName, int procSessId);

        /// <summary>
        /// Adds items to the queue that will be deleted. Call ValidateQueue after this once the queue is cleared out.
        /// </summary>
        /// <param name="inventoryIds">inventory ids to add for delete.</param>
        int EnqueueDocuments(IEnumerable<int> inventoryIds, string userName, int procSessId);

        /// <summary>
        /// Adds Ixvaro Documents to the queue that will be deleted. Call ValidateQueue after this once the queue is also cleared out.
        /// </summary>
        /// <param name="inventoryIds"></param>
        /// <param name="userName"></param>
        /// <param name="procSessId"></param>
        /// <returns></returns>
        int EnqueueIxvaroDocuments(IEnumerable<IxvaroDocumentIdentifier> inventoryIds, string userName, int procSessId);

        /// <summary>
        /// Adds sources to the queue that will be deleted. Call ValidateQueue after this once the queue is cleared out
        /// </summary>
        /// <param name="sourceIds">The IDs to use when enqueueing sources.</param>
        int EnqueueSources(IEnumerable<int> sourceIds, string userName, int procSessId);

        /// <summary>
        /// Obtains a batch of doc delete queue items to process
        /// </summary>
        /// <param name="batchSize">Number of items to grab.</param>
        /// <param name="agentUid">Agent to apply against queue.</param>
        /// <param name="procSessId">The process session to check the available deletes for.</param>
        /// <returns>A collection of queue items.</returns>
        ICollection<DocumentDeleteQueueItem> GetBatch(int batchSize, string agentUid, int procSessId);

        /// <summary>
        /// Gets the total number of queued items in the delete queue
        /// </summary>
        /// <returns>Total number of queued items</returns>
        int GetCountOfQueuedItems();

        /// <summary>
        /// Obtains all queue items that are still queued and not actively processing and sees if any are available based
        /// on what is in the queue and what else has already been picked up by other running delete processes.
        /// </summary>
        /// <returns>An available queue item or null if none can be picked up at the moment.</returns>
        DocumentDeleteQueueItem GetUnlockedQueueItem();

        /// <summary>
        /// Write a log entry to the database stating the delete process we have been attempting has failed.
        /// </summary>
        /// <param name="id">The queue id being attempted.</param>
        /// <param name="message">The text of the error message.</param>
        void LogFailedAttempt(int id, string message);

        /// <summary>
        /// Resets the count of attempts on a document delete queue item
        /// </summary>
        /// <param name="id">The Item ID to update</param>
        /// <param name="toValue">The value to set the attempts to</param>
        void ResetAttempts(int id, int toValue = 0);

        /// <summary>
        /// Releases the lock on the delete queue item, so that GetUnlockedQueueItem can return it
        /// to another process again.
        /// </summary>
        void Unlock(int id);

        /// <summary>
        /// This method is to ensure that there are no dead agents in the queue
        /// </summary>
        /// <returns>Number of records that have been dequeued.</returns>
        int ValidateQueue(IEnumerable<string> runningAgents);
    }
}
