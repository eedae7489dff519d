/*
 * Declares the contract for the indexer queues: queuing inventory items for adding to or deleting
 * from an index storage, queuing index operations, reading pending work for a storage, and marking
 * operations completed, failed or canceled. Many methods take a procSessId, and several default it
 * to 0.
 */
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Indexing;
using IXVARO.EdaData.Queues;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    public interface IIndexerQueueModel
    {
        bool AnyAvailable(IndexOperation operation, int procSessId = 0);
        bool AnyInQueue();
        bool AnyInQueue(IndexOperation operation, int procSessId = 0);
        bool AnyPendingItemsInQueue(int procSessId);
        int AssignQueueItemsToIndexStorage(int indexStorageId, int numberOfItemsToAssign, int procSessId);
        int ClearInvalidItemsFromDeleteQueueItems();
        /// <summary>
        /// The batch form takes a sequence of index storage ids and EnqueueOperationSingle takes
        /// one id; both return an int and default procSessId to 0.
        /// </summary>
        int EnqueueOperation(IndexOperation operation, IEnumerable<int> indexStorageIds, int procSessId = 0);
        int EnqueueOperationSingle(IndexOperation operation, int indexStorageId, int procSessId=0);
        ICollection<IndexerDeleteQueueItem> GetIndexerDeleteQueueItems(int indexStorageId, int maxNumberToRetrieve);
        IList<int> GetIndexesWithPendingItems();
        /// <summary>
        /// maxAttempts and numberOfItemsToRetrieve are passed with the storage and session ids, so
        /// the caller sets both the attempt limit and the batch size.
        /// </summary>
        ICollection<IndexerItem> GetItemDataToBeIndexed(int indexStorageId, int procSessId, int maxAttempts, int numberOfItemsToRetrieve);
        IEnumerable<IndexOperationQueueItem> IterateQueue(string agentUid, IndexOperation operation, int procSessId);
        int NumberOfPendingAdds();
        int NumberOfPendingAdds(int indexStorageID);
        int NumberOfPendingRemoves();
        int NumberOfPendingRemoves(int indexStorageID);
        /// <summary>
        /// Each of these three takes an IndexOperationQueueItem, the element type that IterateQueue
        /// yields.
        /// </summary>
        void OperationCanceled(IndexOperationQueueItem queueItem);
        void OperationCompleted(IndexOperationQueueItem queueItem);
        void OperationFailed(IndexOperationQueueItem queueItem);
        void QueueForIxvaroDelete(int indexStorageId, List<string> indexedFiles, int procSessId);
        void QueueIndexesWithWork(int procSessId);
        void QueueItemForDelete(InventoryItem item, int procSessId);
        void QueueItemsForDelete(IEnumerable<InventoryItemIndexInfo> inventoryIds, int procSessId);
        /// <summary>
        /// Three overloads: one takes only the session id, one a single InventoryItem, and one a
        /// sequence of inventory ids.
        /// </summary>
        void QueueItemsForIndexer(int procSessId);
        void QueueItemsForIndexer(InventoryItem item, int procSessId);
        void QueueItemsForIndexer(IEnumerable<int> inventoryIds, int procSessId);
        void RemoveFromIndexerDeleteQueue(IEnumerable<int> ids);
        void RemoveFromIndexerQueue(IEnumerable<int> indexerQueueIds);
        void ResetItemsInIndex(int indexStorageID);
        int ValidateQueue(Activities activity, IEnumerable<string> runningAgents);
    }
}
