/*
 * Declares two indexing queues tied to index storage ids and processing sessions, one for items to
 * add and one for deletions. Items are queued by inventory id or by session, assigned to an index
 * storage in counts, and then read per storage for indexing. Delete entries are read per storage
 * as IndexerDeleteQueueItem records.
 */
using System.Collections.Generic;
using IXVARO.EdaData.Indexing;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Queues;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    public interface IIndexerQueueItemRepository
    {
        bool AnyPendingItemsInQueue(int procSessId);
        int AssignQueueItemsToIndexStorage(int indexStorageId, int numberOfItemsToAssign, int procSessId);
        int ClearInvalidItemsFromDeleteQueueItems();
        ICollection<IndexerDeleteQueueItem> GetIndexerDeleteQueueItems(int indexStorageId, int maxNumberToRetrieve);
        IList<int> GetIndexesWithPendingItems();
        ICollection<IndexerItem> GetItemDataToBeIndexed(int indexStorageId, int procSessId, int maxAttempts, int numberOfItemsToRetrieve);
        /// <summary>
        /// Pending counts come in a case-wide form and a per-storage form, for both adds and
        /// removes.
        /// </summary>
        int NumberOfPendingAdds();
        int NumberOfPendingAdds(int indexStorageID);
        int NumberOfPendingRemoves();
        int NumberOfPendingRemoves(int indexStorageID);
        /// <summary>
        /// Each bulk queue and remove call takes an explicit queueBatchSize alongside the ids.
        /// </summary>
        void QueueForDelete(IEnumerable<int> inventoryIds, int queueBatchSize, int procSessId);
        void QueueForDelete(IEnumerable<InventoryItemIndexInfo> indexInfos, int queueBatchSize, int procSessId);
        void QueueForIxvaroDelete(int indexStorageId, List<string> indexedFiles, int queueBatchSize, int procSessId);
        void QueueItemsForIndexer(int procSessId);
        void QueueItemsForIndexer(IEnumerable<int> inventoryIds, int queueBatchSize, int procSessId);
        void RemoveFromIndexerDeleteQueue(IEnumerable<int> ids, int queueBatchSize);
        void RemoveFromIndexerQueue(IEnumerable<int> indexerQueueIds, int queueBatchSize);
        void ResetItemsInIndex(int indexStorageID, string indexingActivityName);
    }
}
