/*
 * Gives callers read and update access to a case's content items by delegating every call to the
 * injected content item repository. Those calls cover single and bulk lookups, uningested batches
 * and their sizes, email-threading input, and near-duplicate and threading status. Each method
 * returns the repository's result as is, so batching, ordering and status rules live in the
 * repository rather than here.
 */
using IXVARO.EdaData;
using IXVARO.EdaData.Contents;
using IXVARO.EdaRepository.CaseRepos.Metadata;
using System.Collections.Generic;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    internal sealed class ContentItemModel : IContentItemModel
    {
        private readonly IContentItemRepository ContentItemRepo;

        internal ContentItemModel(IContentItemRepository contentItemRepo)
        {
            ContentItemRepo = contentItemRepo;
        }

        public void AddContentItem(ContentItem contentItem)
        {
            ContentItemRepo.AddContentItem(contentItem);
        }

        public bool AnyItemsWithContentUnprocessedForNearDup()
        {
            return ContentItemRepo.AnyItemsWithContentUnprocessedForNearDup();
        }

        public ICollection<ContentItem> GetAllContentItems()
        {
            return ContentItemRepo.GetAllContentItems();
        }

        /// <summary>
        /// The model keeps no cursor between calls, so each batch depends only on the starting ID
        /// and the maximum count passed in.
        /// </summary>
        public ICollection<ContentItem> GetBatchedUningestedContentItemsWithContent(int startingId, int numberOfItemsToRetrieve)
        {
            return ContentItemRepo.GetBatchedUningestedContentItemsWithContent(startingId, numberOfItemsToRetrieve);
        }

        /// <summary>
        /// Takes the same starting ID and count parameters as
        /// GetBatchedUningestedContentItemsWithContent but returns only long size values rather
        /// than the items.
        /// </summary>
        public ICollection<long> GetBatchedUningestedContentSizesWithContent(int startingId, int numberOfItemsToRetrieve)
        {
            return ContentItemRepo.GetBatchedUningestedContentSizesWithContent(startingId, numberOfItemsToRetrieve);
        }

        /// <summary>
        /// Both a starting ID and a previous ID are forwarded with the batch size; how they bound
        /// the batch is decided by the repository.
        /// </summary>
        public ICollection<EmailThreadingProcessingData> GetContentForEmailThreading(int startId, int previousId, int batchSize)
        {
            return ContentItemRepo.GetContentForEmailThreading(startId, previousId, batchSize);
        }

        public ContentItem GetContentItem(int inventoryItemId)
        {
            return ContentItemRepo.GetContentItem(inventoryItemId);
        }

        public ICollection<ContentItem> GetContentItems(IEnumerable<int> inventoryItemIds)
        {
            return ContentItemRepo.GetContentItems(inventoryItemIds);
        }

        public int GetCountOfContentItemsForSource(int sourceId)
        {
            return ContentItemRepo.GetCountOfContentItemsForSource(sourceId);
        }

        public int GetHighestEmailThreadProcessedInventoryId()
        {
            return ContentItemRepo.GetHighestEmailThreadProcessedInventoryId();
        }

        public ICollection<int> GetInventoryIdsOfItemsWithNonzeroContentSize()
        {
            return ContentItemRepo.GetInventoryIdsOfItemsWithNonzeroContentSize();
        }

        public ICollection<int> GetInventoryIdsOfUnthreadedContentItemsForSource(int sourceId)
        {
            return ContentItemRepo.GetInventoryIdsOfUnthreadedContentItemsForSource(sourceId);
        }

        public ICollection<int> GetInventoryItemIdsForAllContentItems()
        {
            return ContentItemRepo.GetInventoryItemIdsForAllContentItems();
        }

        /// <summary>
        /// Works on one inventory ID, unlike the two status updates below, which take a set of IDs.
        /// </summary>
        public void ResetAnalyticsStatus(int inventoryId)
        {
            ContentItemRepo.ResetAnalyticsStatus(inventoryId);
        }

        public void UpdateContentItem(ContentItem contentItem)
        {
            ContentItemRepo.UpdateContentItem(contentItem);
        }

        /// <summary>
        /// Both status updates take a set of inventory IDs and a single AnalyticsStatus, so every
        /// ID in one call receives the same status.
        /// </summary>
        public void UpdateNearDupeStatus(IEnumerable<int> inventoryIds, AnalyticsStatus status)
        {
            ContentItemRepo.UpdateNearDupeStatus(inventoryIds, status);
        }

        public void UpdateThreadingStatus(IEnumerable<int> inventoryIds, AnalyticsStatus status)
        {
            ContentItemRepo.UpdateThreadingStatus(inventoryIds, status);
        }
    }
}
