using System.Collections;
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Contents;
using IXVARO.EdaData.Inventory;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    /// <summary>
    /// Extracted content per inventory item, with the analytics states for threading and
    /// near-duplicate work.
    /// </summary>
    public interface IContentItemModel
    {
        void AddContentItem(ContentItem contentItem);

        /// <summary>
        /// Retrieves all of the content items and their corresponding ids from the database.
        /// </summary>
        ICollection<ContentItem> GetAllContentItems();

        /// <summary>
        /// Retrieves the content item from the database for the specified inventory item id.
        /// </summary>
        /// <param name="inventoryItemId">The primary key of the inventory item id.</param>
        ContentItem GetContentItem(int inventoryItemId);

        /// <summary>
        /// Retrieves the sizes of a batch of content items for doc process.
        /// </summary>
        /// <param name="startingId">The starting point of the item id column.</param>
        /// <param name="numberOfItemsToRetrieve">The number of items to retrieve.</param>
        ICollection<long> GetBatchedUningestedContentSizesWithContent(int startingId,
                                                                         int numberOfItemsToRetrieve);

        /// <summary>
        /// Retrieves a batch of content items that have not been ingested and contain content.
        /// </summary>
        /// <param name="startingId">The starting point for the content item Id column.</param>
        /// <param name="numberOfItemsToRetrieve">The number of items to retrieve.</param>
        ICollection<ContentItem> GetBatchedUningestedContentItemsWithContent(int startingId,
                                                                             int numberOfItemsToRetrieve);

        /// <summary>
        /// Inventory ids of every item that has a content row, whether or not it was ingested.
        /// </summary>
        ICollection<int> GetInventoryItemIdsForAllContentItems();

        int GetCountOfContentItemsForSource(int sourceId);

        /// <summary>
        /// Gets the inventory ids of the items with a nonzero content size
        /// </summary>
        /// <returns>Ids of items with the size higher than 0</returns>
        ICollection<int> GetInventoryIdsOfItemsWithNonzeroContentSize();

        /// <summary>
        /// Update the Analytics Status for the selected ID of the item
        /// </summary>
        /// <param name="inventoryId">content item inventory ID</param>
        void ResetAnalyticsStatus(int inventoryId);

        /// <summary>
        /// Updates the database for the specified content item.
        /// </summary>
        /// <param name="contentItem">The content item to be updated.</param>
        void UpdateContentItem(ContentItem contentItem);

        /// <summary>
        /// Updates the database for the specified threading status to status for rows in the inventoryIds collection
        /// </summary>
        /// <param name="inventoryIds">collection of inventory item ids</param>
        /// <param name="status">AnalyticsStatus to use to update the row</param>
        void UpdateThreadingStatus(IEnumerable<int> inventoryIds, AnalyticsStatus status);

        /// <summary>
        /// Updates the database for the specificed NearDupe Status to status for the rows in the inventoryIds collectio 
        /// </summary>
        /// <param name="inventoryIds">collection of inventory item ids</param>
        /// <param name="status">AnalyticsStatus to use to update the row</param>
        void UpdateNearDupeStatus(IEnumerable<int> inventoryIds, AnalyticsStatus status);

        /// <summary>
        /// Get the most recently processed conversation pid from the content items
        /// </summary>
        int GetHighestEmailThreadProcessedInventoryId();

        /// <summary>
        /// One batch of content for email threading, read from startId onward; previousId marks
        /// where the prior batch ended and batchSize caps the count.
        /// </summary>
        ICollection<EmailThreadingProcessingData> GetContentForEmailThreading(int startId, int previousId, int batchSize);

        /// <summary>
        /// Items of one source that still await threading, for processing a single source.
        /// </summary>
        ICollection<int> GetInventoryIdsOfUnthreadedContentItemsForSource(int sourceId);

        ICollection<ContentItem> GetContentItems(IEnumerable<int> inventoryItemIds);

        /// <summary>
        /// True while any item with content has not been through near-duplicate analysis yet.
        /// </summary>
        bool AnyItemsWithContentUnprocessedForNearDup();
    }
}
