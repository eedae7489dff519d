namespace IXVARO.EdaRepository.CaseRepos.Metadata;

using System.Collections.Generic;

using IXVARO.EdaData;
using IXVARO.EdaData.Contents;

/// <summary>
/// Case database repository interface for content.
/// </summary>
public interface IContentItemRepository
{
    /// <summary>
    /// Adds the content item.
    /// </summary>
    /// <param name="contentItem">The content item.</param>
    void AddContentItem(ContentItem contentItem);

    /// <summary>
    /// Checks to see if there are items that have been processed for content prior to the last import.
    /// </summary>
    /// <returns></returns>
    bool AnyItemsWithContentUnprocessedForNearDup();

    /// <summary>
    /// Gets the all content items (InventoryItemContent).
    /// </summary>
    /// <returns></returns>
    ICollection<ContentItem> GetAllContentItems();

    /// <summary>
    /// Gets a batch of content items that have not been ingested.
    /// </summary>
    /// <param name="startingId">The inventory id to start at (0 is the first one).</param>
    /// <param name="numberOfItemsToRetrieve">The number of items to retrieve.</param>
    /// <returns>collection of ContentItem instances</returns>
    ICollection<ContentItem> GetBatchedUningestedContentItemsWithContent(int startingId, int numberOfItemsToRetrieve);

    /// <summary>
    /// Gets a batch of content sizes that have not been ingested.
    /// </summary>
    /// <param name="startingId">The inventory id to start at (0 is the first one).</param>
    /// <param name="numberOfItemsToRetrieve">The number of items to retrieve.</param>
    /// <returns>collection of long instances representing the size.</returns>
    ICollection<long> GetBatchedUningestedContentSizesWithContent(int startingId, int numberOfItemsToRetrieve);

    /// <summary>
    /// Gets the content information for email threading.
    /// </summary>
    /// <param name="startId">Where to start in the list.</param>
    /// <param name="previousId">The previous last-allowed-id</param>
    /// <param name="batchSize">Approximately how much content to get.  `Approximately` because the DB call gets a minimum of one message conversation.</param>
    /// <returns>array of data</returns>
    ICollection<EmailThreadingProcessingData> GetContentForEmailThreading(int startId, int previousId, int batchSize);

    /// <summary>
    /// Gets the content item (InventoryItemContent).
    /// </summary>
    /// <param name="inventoryItemId">The inventory item identifier.</param>
    /// <returns></returns>
    ContentItem GetContentItem(int inventoryItemId);

    /// <summary>
    /// Gets the content items.
    /// </summary>
    /// <param name="inventoryItemIds">The inventory item ids.</param>
    /// <returns></returns>
    ICollection<ContentItem> GetContentItems(IEnumerable<int> inventoryItemIds);

    /// <summary>
    /// Gets the count of content items for a source. The source could be a single
    /// PST or container.
    /// </summary>
    /// <param name="sourceId">The source id.</param>
    /// <returns></returns>
    int GetCountOfContentItemsForSource(int sourceId);

    /// <summary>
    /// Gets the highest inventory id processed for email threading.
    /// </summary>
    /// <returns></returns>
    int GetHighestEmailThreadProcessedInventoryId();

    /// <summary>
    /// Gets the inventory ids of items with nonzero content size: Mail items and childless Email Attachments.
    /// </summary>
    /// <returns></returns>
    ICollection<int> GetInventoryIdsOfItemsWithNonzeroContentSize();

    /// <summary>
    /// Gets the ids of unthreaded items for source.
    /// </summary>
    /// <param name="sourceId">The source id.</param>
    /// <returns></returns>
    ICollection<int> GetInventoryIdsOfUnthreadedContentItemsForSource(int sourceId);

    /// <summary>
    /// Gets the inventory item ids for all content items.
    /// </summary>
    /// <returns></returns>
    ICollection<int> GetInventoryItemIdsForAllContentItems();

    /// <summary>
    /// Sets the specified inventory item's content status to be 'ready for near dup check'.
    /// </summary>
    /// <param name="inventoryId">The inventory id.</param>
    void ResetAnalyticsStatus(int inventoryId);

    /// <summary>
    /// Updates the content item status in indexing.
    /// </summary>
    /// <param name="contentItem">The content item.</param>
    void UpdateContentItem(ContentItem contentItem);

    /// <summary>
    /// Updates the near dupe status.
    /// </summary>
    /// <param name="inventoryIds"></param>
    /// <param name="status"></param>
    void UpdateNearDupeStatus(IEnumerable<int> inventoryIds, AnalyticsStatus status);

    /// <summary>
    /// Updates the threading status.
    /// </summary>
    /// <param name="inventoryIds"></param>
    /// <param name="status"></param>
    void UpdateThreadingStatus(IEnumerable<int> inventoryIds, AnalyticsStatus status);
}
