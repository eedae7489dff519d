using IXVARO.EdaData;
using IXVARO.EdaData.Tagging;
using System.Collections.Generic;

namespace IXVARO.EdaRepository.CaseRepos;

/// <summary>
/// Tag Repository interface
/// </summary>
public interface ITagRepository
{
    /// <summary>
    /// Adds the tag to exception types.
    /// </summary>
    /// <param name="exceptionTypes">The exception types.</param>
    /// <param name="tag">The tag.</param>
    void AddTagToExceptionTypes(IEnumerable<ExceptionTypeInfo> exceptionTypes, Tag tag);

    /// <summary>
    /// Adds the tag to inventory items.
    /// </summary>
    /// <param name="inventoryItemIds">The inventory item ids.</param>
    /// <param name="tag">The tag.</param>
    /// <returns></returns>
    AddTagResults AddTagToInventoryItems(ICollection<int> inventoryItemIds, Tag tag);

    /// <summary>
    /// Adds the tag to searches.
    /// </summary>
    /// <param name="searchIds">The search ids.</param>
    /// <param name="tag">The tag.</param>
    void AddTagToSearches(IEnumerable<int> searchIds, Tag tag);
        
    /// <summary>
    /// Adds the tag to import session items.
    /// </summary>
    /// <param name="importSessionId">The import session id.</param>
    /// <param name="tag">The tag.</param>
    /// <returns>How many items were tagged</returns>
    int AddTagToImportSessionItems(int importSessionId, Tag tag);

    /// <summary>
    /// Adds the tag to source items.
    /// </summary>
    /// <param name="sourceIds">The source ids.</param>
    /// <param name="tag">The tag.</param>
    /// <returns>How many items were tagged</returns>
    int AddTagToSourceItems(IEnumerable<int> sourceIds, Tag tag);

    /// <summary>
    /// Applies and removes tags across a saved search's results in one call. When
    /// applyToAllFamilyMembers is left at false, family members are not requested.
    /// </summary>
    void BulkTagSearchResults(int savedSearchId, IEnumerable<int> tagIdsToApply, IEnumerable<int> tagIdsToRemove, bool applyToAllFamilyMembers = false);

    /// <summary>
    /// Burns the inventory item tags.
    /// </summary>
    /// <param name="inventoryItemsToBurn">The inventory item ids.</param>
    /// <param name="tagId">The tag id.</param>
    void BurnInventoryItemTags(IEnumerable<int> inventoryItemsToBurn, int tagId);

    /// <summary>
    /// Initiates the burning of exports, searches, and inventory for the given tags
    /// </summary>
    /// <param name="tagsToBurn">The tags to burn.</param>
    void BurnTagItems(IList<Tag> tagsToBurn);

    /// <summary>
    /// Initiates the burning of all scripts, bookmarks, tags, memos, etc. for the search.
    /// </summary>
    /// <param name="savedSearchId">The saved search id.</param>
    void BurnTagsForSearch(int savedSearchId);

    /// <summary>
    /// Creates a new tag.
    /// </summary>
    /// <param name="tagName">Name of the tag.</param>
    /// <returns></returns>
    Tag CreateTag(string tagName);

    /// <summary>
    /// Creates new tags.
    /// </summary>
    /// <param name="tagNames">The tag names.</param>
    /// <returns></returns>
    IList<Tag> CreateTags(IList<string> tagNames);

    /// <summary>
    /// Deletes the tags.
    /// </summary>
    /// <param name="tagIds">The tag ids.</param>
    /// <returns></returns>
    IList<Tag> DeleteTags(IList<int> tagIds);

    /// <summary>
    /// Filters the system tags.
    /// </summary>
    /// <returns></returns>
    ICollection<int> GetAllExcludedTagIds();

    /// <summary>
    /// Get all instances of a tag for deduping
    /// </summary>
    /// <returns></returns>
    ICollection<InventoryGroupTag> GetAllInventoryGroupTags();

    /// <summary>
    /// Gets the tag ids that have export activity.
    /// </summary>
    /// <returns></returns>
    ICollection<int> GetAllTagIdsWithExport();

    /// <summary>
    /// Gets all tags.
    /// </summary>
    /// <returns>List of Tag</returns>
    IList<Tag> GetAllTags();

    /// <summary>
    /// Gets all tags info.
    /// </summary>
    /// <returns>List of TagInfo</returns>
    IList<TagInfo> GetAllTagsInfo();

    /// <summary>
    /// Gets the distinct tags applied to the documents in the export.
    /// </summary>
    /// <param name="exportId">The export id.</param>
    /// <returns></returns>
    ICollection<Tag> GetDistinctTagsForExportOrderByName(int exportId);

    /// <summary>
    /// Gets the type of doc and tag info.
    /// </summary>
    /// <param name="inventoryItemIds">The inventory item ids.</param>
    /// <returns></returns>
    IList<DocTagInfo> GetDocTagInfo(IEnumerable<int> inventoryItemIds);

    /// <summary>
    /// Returns the DocumentTypes for the documents in the export, and the distinct Tags
    /// applied to the documents.
    /// </summary>
    /// <param name="exportId">The export id.</param>
    /// <returns></returns>
    IList<DocTagInfo> GetDocTagInfoForExport(int exportId);

    /// <summary>
    /// Returns a checksum of the group tags where Burned == false.
    /// </summary>
    /// <returns></returns>
    int GetGroupTagsChecksum();

    /// <summary>
    /// Gets the inventory item tag ids, name, and GroupNum.
    /// </summary>
    /// <param name="tagId">The tag id.</param>
    /// <returns>Collection of InventoryItemTag</returns>
    ICollection<InventoryItemTag> GetInventoryItemTags(int tagId);

    /// <summary>
    /// Gets the inventory item tags that have export activity.
    /// </summary>
    /// <param name="exportId">The export id.</param>
    /// <returns></returns>
    ICollection<InventoryItemTag> GetInventoryItemTagsForExport(int exportId);

    /// <summary>
    /// Gets the tag.
    /// </summary>
    /// <param name="tagId">The tag id.</param>
    /// <returns>Tag</returns>
    Tag GetTag(int tagId);

    /// <summary>
    /// Gets the tag.
    /// </summary>
    /// <param name="tagName">The tag name.</param>
    /// <returns>Tag</returns>
    Tag GetTag(string tagName);

    /// <summary>
    /// Gets the number of standard tags.
    /// </summary>
    /// <returns></returns>
    int GetTagCount();

    /// <summary>
    /// Gets the tagged exception types.
    /// </summary>
    /// <returns></returns>
    IList<string> GetTaggedExceptionTypes(Tag tag = null);

    /// <summary>
    /// Returns a list of all inventory item ids including notes that are in tag, or attached notes in the tag
    /// </summary>
    /// <param name="tagId">The tag id.</param>
    /// <returns></returns>
    IList<int> GetTaggedFamilyInventoryItemIds(int tagId);

    /// <summary>
    /// Counts the number of docs in the specified tag.
    /// </summary>
    /// <param name="tagIds"></param>
    /// <returns></returns>
    int GetTaggedFamilyInventoryItemIdsCount(IEnumerable<int> tagIds);

    /// <summary>
    /// Gets the tagged inventory item ids that are not notes, or top-level notes that are not attached to non-tagged docs (exclude)
    /// </summary>
    /// <param name="tagIds">The tag ids.</param>
    /// <returns></returns>
    IList<int> GetTaggedInventoryItemIds(ICollection<int> tagIds);

    /// <summary>
    /// Gets the tagged inventory item ids count.
    /// </summary>
    /// <param name="sourceIds">The source ids.</param>
    /// <returns></returns>
    int GetTaggedInventoryItemIdsCount(IEnumerable<int> sourceIds);

    /// <summary>
    /// Gets the tags included in the savedSearches.
    /// </summary>
    /// <param name="savedSearches">The saved search ids.</param>
    /// <returns></returns>
    ICollection<int> GetTaggedSearchIds(IList<int> savedSearches);

    /// <summary>
    /// Gets the top level inventory item ids for tagid that are not notes, or top-level notes that are not attached to other items
    /// </summary>
    /// <param name="tagId">The tag id.</param>
    /// <returns></returns>
    IList<int> GetTaggedTopLevelInventoryItemIds(int tagId);

    /// <summary>
    /// Gets the tag info.
    /// </summary>
    /// <param name="tagId">The tag id.</param>
    /// <returns></returns>
    TagInfo GetTagInfo(int tagId);

    /// <summary>
    /// Gets the tags.
    /// </summary>
    /// <param name="tagIds">The tag ids.</param>
    /// <returns></returns>
    ICollection<Tag> GetTags(IEnumerable<int> tagIds);

    /// <summary>
    /// Gets the inventory item tag ids, name, and GroupNum for the items in the batch of inventoryIDs
    /// </summary>
    /// <param name="inventoryIdsInBatch">The inventory ids in the processing batch.</param>
    /// <returns></returns>
    IEnumerable<InventoryItemTag> GetTagsForDocuments(IEnumerable<int> inventoryIdsInBatch);

    /// <summary>
    /// Gets the tags for exception type.
    /// </summary>
    /// <param name="exceptionTypeValue">The exceptionTypeValue.</param>
    /// <returns></returns>
    IList<Tag> GetTagsForExceptionType(int exceptionTypeValue);

    /// <summary>
    /// Gets the distinct tags applied to the documents in the export.
    /// </summary>
    /// <param name="exportId">The export id.</param>
    /// <param name="timeout">Database timeout</param>
    /// <returns></returns>
    IList<Tag> GetTagsForExport(int exportId, int timeout);

    /// <summary>
    /// Gets the tags for an inventory item.
    /// </summary>
    /// <param name="inventoryItemId">The inventory item id.</param>
    /// <returns></returns>
    IList<Tag> GetTagsForInventoryItem(int inventoryItemId);

    /// <summary>
    /// Gets the tags for a saved search.
    /// </summary>
    /// <param name="searchId">The search id.</param>
    /// <returns></returns>
    IList<Tag> GetTagsForSavedSearch(int searchId);

    /// <summary>
    /// Hases the unburned document level tags.
    /// </summary>
    /// <param name="savedSearchId">The saved search id.</param>
    /// <returns></returns>
    bool HasUnburnedDocumentLevelTags(int savedSearchId);

    /// <summary>
    /// Determines whether [is exception type tagged] [the specified exception type value].
    /// </summary>
    /// <param name="exceptionTypeValue">The exceptionTypeValue.</param>
    /// <returns></returns>
    bool IsExceptionTypeTagged(int exceptionTypeValue);

    /// <summary>
    /// Determines whether a particular search is part of any tags.
    /// </summary>
    /// <param name="savedSearchId">The saved search id.</param>
    /// <returns></returns>
    bool IsSavedSearchTagged(int savedSearchId);

    /// <summary>
    /// Removes the tag.
    /// </summary>
    /// <param name="items">The item ids.</param>
    /// <param name="tag">The tag.</param>
    void RemoveTag(IEnumerable<int> items, Tag tag);

    /// <summary>
    /// Removes the tag from the exception types.
    /// </summary>
    /// <param name="exceptionTypes">The exception types.</param>
    /// <param name="tag">The tag.</param>
    void RemoveTag(IEnumerable<ExceptionTypeInfo> exceptionTypes, Tag tag);

    /// <summary>
    /// Removes the tag from searches.
    /// </summary>
    /// <param name="searches">The search ids.</param>
    /// <param name="tag">The tag.</param>
    void RemoveTagFromSearches(IEnumerable<int> searches, Tag tag);

    /// <summary>
    /// Renames the tag.
    /// </summary>
    /// <param name="tagId">The tag id.</param>
    /// <param name="newTagName">New name of the tag.</param>
    Tag RenameTag(int tagId, string newTagName);

    /// <summary>
    /// Updates the doc, note and email tag counts.
    /// </summary>
    /// <param name="updatedTags">The updated tags.</param>
    void UpdateTagsCounts(IList<Tag> updatedTags);
}
