using IXVARO.EdaData;
using IXVARO.EdaData.Indexing;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Queues;
using IXVARO.EdaRepository.CaseRepos.Operations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    /// <summary>
    /// Nicer code for the indexer queue for EDA
    /// </summary>
    internal sealed class IndexQueueModel : IIndexerQueueModel
    {
        private readonly IEdaCase EdaCase;
        private readonly IIndexerQueueItemRepository IndexerQueueItemRepo;
        private readonly IIndexOperationQueueRepository IndexerQueueRepo;
        private readonly IIndexRepository IndexRepository;
        private const int QueueBatchSize = 10000;
        #region Constructors
        internal IndexQueueModel(IIndexOperationQueueRepository indexerQueueRepository, IIndexerQueueItemRepository indexerQueueItemRepository,
            IIndexRepository indexRepository, IEdaCase edaCase)
        { 
            this.IndexerQueueRepo = indexerQueueRepository;
            this.IndexerQueueItemRepo = indexerQueueItemRepository;
            this.IndexRepository = indexRepository;
            this.EdaCase = edaCase;
        }
        #endregion constructors

        #region Public Members
        /// <summary>
        /// Clear requests are answered even when indexing is disabled for the case, so a queued
        /// clear can still drain. Every other operation reports nothing available while indexing is
        /// off.
        /// </summary>
        public bool AnyAvailable(IndexOperation operation, int procSessId = 0)
        {
            //Clearing always works. We need to let the process that queued the items up work.
            if (operation == IndexOperation.Clear)
                return IndexerQueueRepo.AnyAvailable(operation, procSessId);
            else
                return this.EdaCase.Properties.IndexingEnabled && IndexerQueueRepo.AnyAvailable(operation, procSessId);
        }

        /// <summary>
        /// With indexing disabled, only queued clear operations across all sessions count, so
        /// pending add or delete work does not keep the case looking busy.
        /// </summary>
        public bool AnyInQueue()
        {
            if (this.EdaCase.Properties.IndexingEnabled)
                return IndexerQueueRepo.AnyInQueue(); 
            else
                return IndexerQueueRepo.AnyInQueue(IndexOperation.Clear, 0);
        }

        /// <summary>
        /// For Clear this checks availability rather than mere presence, unlike the other
        /// operations, which check presence and are gated on indexing being enabled.
        /// </summary>
        public bool AnyInQueue(IndexOperation operation, int procSessId = 0)
        {
            //Clearing always works. We need to let the process that queued the items up work.
            if (operation == IndexOperation.Clear)
                return IndexerQueueRepo.AnyAvailable(operation, procSessId);
            else
                return this.EdaCase.Properties.IndexingEnabled && IndexerQueueRepo.AnyInQueue(operation, procSessId);
        }

        /// <summary>
        /// Always false while indexing is disabled, even if item rows remain queued for the
        /// session.
        /// </summary>
        public bool AnyPendingItemsInQueue(int procSessId)
        {
            if (this.EdaCase.Properties.IndexingEnabled)
                return IndexerQueueItemRepo.AnyPendingItemsInQueue(procSessId);    
            else
                return false;
        }

        /// <summary>
        /// Indicates that this queue will be associated with the supplied processing session
        /// </summary>
        /// <param name="indexStorageId"></param>
        /// <param name="numberOfItemsToAssign"></param>
        /// <param name="procSessId"></param>
        /// <returns>The updated number of total items</returns>
        public int AssignQueueItemsToIndexStorage(int indexStorageId, int numberOfItemsToAssign, int procSessId)
        {
            return IndexerQueueItemRepo.AssignQueueItemsToIndexStorage(indexStorageId, numberOfItemsToAssign, procSessId);
        }

        /// <summary>
        /// For use in the Explore version of the product where we import more files into a source that we saw on the first import.
        /// We flag all the delete queue items that we saw as invalidated. Since they are not yet invalid, we don't want them in the delete queue.
        /// </summary>
        /// <returns>The number of rows deleted from the queue</returns>
        public int ClearInvalidItemsFromDeleteQueueItems()
        { 
            return IndexerQueueItemRepo.ClearInvalidItemsFromDeleteQueueItems();
        }

        /// <summary>
        /// The case is flagged as having pending work even when nothing was queued, so a zero
        /// return still changes the listing state.
        /// </summary>
        public int EnqueueOperation(IndexOperation operation, IEnumerable<int> indexStorageIds, int procSessId = 0)
        {
            int numQueued = this.IndexerQueueRepo.QueueIndexOperation(operation, indexStorageIds, procSessId);
            this.EdaCase.EdaEnvironment.CaseListings.SetWorkPendingState(this.EdaCase); 

            return numQueued;
        }

        /// <summary>
        /// Wraps the single id in a one-element list so the same queueing and work-pending path is
        /// used.
        /// </summary>
        public int EnqueueOperationSingle(IndexOperation operation, int indexStorageId, int procSessId = 0)
        {
            return this.EnqueueOperation(operation, new List<int>() { indexStorageId}, procSessId);
        }

        public ICollection<IndexerDeleteQueueItem> GetIndexerDeleteQueueItems(int indexStorageId, int maxNumberToRetrieve)
        {
            return IndexerQueueItemRepo.GetIndexerDeleteQueueItems(indexStorageId, maxNumberToRetrieve);
        }

        public IList<int> GetIndexesWithPendingItems()
        {
            return this.IndexerQueueItemRepo.GetIndexesWithPendingItems();
        }

        public ICollection<IndexerItem> GetItemDataToBeIndexed(int indexStorageId, int procSessId, int maxAttempts, int numberOfItemsToRetrieve)
        { 
            return IndexerQueueItemRepo.GetItemDataToBeIndexed(indexStorageId, procSessId, maxAttempts, numberOfItemsToRetrieve);
        }

        /// <summary>
        /// Iterate through an indexer queue for the specified work type (add, delete or clear) and return the next item one at a time to be processed
        /// When Processing happens in the workflow the operation and procSessId will be populated to do the work on that processing session
        /// </summary>
        /// <param name="agentUid"></param>
        /// <param name="operation"></param>
        /// <param name="procSessId"></param>
        /// <returns></returns>
        public IEnumerable<IndexOperationQueueItem> IterateQueue(string agentUid, IndexOperation operation, int procSessId = 0)
        {
            // Each ReadNext call is made only when the caller asks for the next element, so the
            // loop stops as soon as the repository returns null or the caller stops enumerating.
            IndexOperationQueueItem item;

            while ((item = this.IndexerQueueRepo.ReadNext(agentUid, operation, procSessId)) != null)
            {
                //update the index state as we are about to process this operation
                this.IndexRepository.UpdateIndexState(item.IndexStorageId, this.IndexStateFromOperation(operation));

                yield return item;
            }
        }
        /// <summary>
        /// Reports zero while indexing is disabled, whatever rows are queued. Pending removes are
        /// not gated this way.
        /// </summary>
        public int NumberOfPendingAdds()
        {
            if (this.EdaCase.Properties.IndexingEnabled)
                return this.IndexerQueueItemRepo.NumberOfPendingAdds();
            else
                return 0;
        }

        public int NumberOfPendingAdds(int indexStorageID) 
        {
            if (this.EdaCase.Properties.IndexingEnabled)
                return this.IndexerQueueItemRepo.NumberOfPendingAdds(indexStorageID);
            else
                return 0;
        }

        public int NumberOfPendingRemoves()
        {
            return this.IndexerQueueItemRepo.NumberOfPendingRemoves();
        }

        public int NumberOfPendingRemoves(int indexStorageID)
        { 
            return this.IndexerQueueItemRepo.NumberOfPendingRemoves(indexStorageID);
        }

        /// <summary>
        /// The queue item is left in place, so a cancelled operation can be read again; only the
        /// index state is reset.
        /// </summary>
        public void OperationCanceled(IndexOperationQueueItem queueItem)
        {
            this.IndexRepository.UpdateIndexState(queueItem.IndexStorageId, IXVARO.EdaData.IndexStates.None);
        }

        public void OperationCompleted(IndexOperationQueueItem queueItem)
        {
            // Dequeue comes before the state reset, so the index never reads as idle while its
            // finished operation is still queued.
            this.IndexerQueueRepo.Dequeue(queueItem.Id); 
            this.IndexRepository.UpdateIndexState(queueItem.IndexStorageId, IXVARO.EdaData.IndexStates.None);
        }

        public void OperationFailed(IndexOperationQueueItem queueItem)
        {
            // Below the case's attempt limit the item stays queued for another try; at or above it
            // the item is dropped. The index state is reset to None either way.
            if (queueItem.Attempts >= this.EdaCase.Properties.MaxIndexerAttempts)
            {
                this.IndexerQueueRepo.Dequeue(queueItem.Id);
            }
            
            this.IndexRepository.UpdateIndexState(queueItem.IndexStorageId, IXVARO.EdaData.IndexStates.None);
        }

        public void QueueForIxvaroDelete(int indexStorageId, List<string> indexedFiles, int procSessId)
        {
            this.IndexerQueueItemRepo.QueueForIxvaroDelete(indexStorageId, indexedFiles, QueueBatchSize, procSessId);
        }

        public void QueueIndexesWithWork(int procSessId)
        {
            this.IndexRepository.QueueIndexesWithWork(procSessId);
        }

        /// <summary>
        /// Queues the delete, then marks indexes with work and adds analytics jobs for the same
        /// session. This runs whether or not indexing is enabled.
        /// </summary>
        public void QueueItemForDelete(InventoryItem item, int procSessId)
        {
            this.IndexerQueueItemRepo.QueueForDelete(new List<int> { item.Id }, QueueBatchSize, procSessId);
            this.QueueIndexesWithWork(procSessId);

            this.QueueAnalyticsJobs(procSessId);  
        }

        public void QueueItemsForDelete(IEnumerable<InventoryItemIndexInfo> indexInfos, int procSessId)
        {
            this.IndexerQueueItemRepo.QueueForDelete(indexInfos, QueueBatchSize, procSessId);
            this.QueueIndexesWithWork(procSessId);

            this.QueueAnalyticsJobs(procSessId);  
        }

        /// <summary>
        /// Indicates that we want to index anything in the ProcessedArtifacts table that is not already indexed.
        /// </summary>
        public void QueueItemsForIndexer(int procSessId)
        {
            // With indexing disabled nothing is queued and no preparing or analytics jobs are
            // added.
            if (!this.EdaCase.Properties.IndexingEnabled)
                return;

            this.IndexerQueueItemRepo.QueueItemsForIndexer(procSessId);
            this.QueuePrepareIndexingJob(procSessId);
            this.QueueAnalyticsJobs(procSessId);
        }

        public void QueueItemsForIndexer(InventoryItem item, int procSessId)
        {
            this.QueueItemsForIndexer(new List<int> { item.Id }, procSessId);
        }

        public void QueueItemsForIndexer(IEnumerable<int> inventoryIds, int procSessId)
        {
            if (!this.EdaCase.Properties.IndexingEnabled)
                return;

            // Ids are handed to the repository with a batch size of 10000, so a large id list is
            // split into batches of that size.
            this.IndexerQueueItemRepo.QueueItemsForIndexer(inventoryIds, QueueBatchSize, procSessId);
            this.QueuePrepareIndexingJob(procSessId);
            this.QueueAnalyticsJobs(procSessId);

            this.EdaCase.EdaEnvironment.CaseListings.SetWorkPendingState(this.EdaCase);
        }

        public void RemoveFromIndexerDeleteQueue(IEnumerable<int> ids )
        {
            this.IndexerQueueItemRepo.RemoveFromIndexerDeleteQueue(ids, QueueBatchSize);
        }

        public void RemoveFromIndexerQueue(IEnumerable<int> indexerQueueIds)
        {
            this.IndexerQueueItemRepo.RemoveFromIndexerQueue(indexerQueueIds, QueueBatchSize);
        }

        public void ResetItemsInIndex(int indexStorageID)
        {
            // The finally block sets the work-pending state even when the reset throws, so the
            // case is still flagged after a partial reset.
            try
            {
                this.IndexerQueueItemRepo.ResetItemsInIndex(indexStorageID, Activities.IndexingDocumentText.ToString());
            }
            finally
            {
                //Queueing work, means it will now be available.
                this.EdaCase.EdaEnvironment.CaseListings.SetWorkPendingState(this.EdaCase);
            }
        }

        /// <summary>
        /// Finds operations that are not currently available to be worked on and get them available
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="runningAgents"></param>
        /// <returns></returns>
        public int ValidateQueue(Activities activity, IEnumerable<string> runningAgents)
        {
            // Only the four index activities map to operations; any other activity throws before
            // the repository is called.
            return this.IndexerQueueRepo.ValidateQueue(this.ActivityToOperation(activity), runningAgents);
        }
        #endregion public members

        #region Private methods

        private IndexOperation ActivityToOperation(Activities activity)
        {
            switch (activity)
            {
                case Activities.DeletingIndex: return IndexOperation.Delete;
                case Activities.ClearingIndex: return IndexOperation.Clear;
                // AddingDocumentsToIndex maps to the combined add and delete cycle rather than to
                // a plain add.
                case Activities.AddingDocumentsToIndex: return IndexOperation.AddDeleteCycle;
                case Activities.Indexing: return IndexOperation.Add;
                default: throw new Exception("Unable to convert activity to index operation - [" + activity.ToString() + "]");
            }
        }

        private IndexStates IndexStateFromOperation(IndexOperation operation)
        {
            switch (operation)
            {
                case IndexOperation.Add: return IndexStates.Indexing;
                case IndexOperation.Clear: return IndexStates.Clearing;
                case IndexOperation.Delete: return IndexStates.Deleting;
                // The add and delete cycle shows the same Indexing state as a plain add.
                case IndexOperation.AddDeleteCycle: return IndexStates.Indexing;
                default: throw new Exception("Unable to determine state from index operation [" + operation.ToString() + "]");
            }
        }

        private void QueueAnalyticsJobs(int procSessId)
        {
            // Each analytics job is added only when its feature is enabled, so with both disabled
            // this adds no jobs.
            if (this.EdaCase.Properties.NearDupeEnabled)
                this.EdaCase.JobsModel.AddJob(Activities.IdentifyingExactDuplicates, 0, string.Empty, procSessId);
            if (this.EdaCase.Properties.EmailThreadingEnabled)
                this.EdaCase.JobsModel.AddJob(Activities.IdentifyingThreadedEmailsPostMembership, 0, string.Empty, procSessId);
        }
  
        private void QueuePrepareIndexingJob(int procSessId)
        {
            if (this.EdaCase.Properties.IndexingEnabled)
                this.EdaCase.JobsModel.AddJob(Activities.PreparingIndexerQueue, 0, string.Empty, procSessId);
        }
        #endregion private methods
    }
}
