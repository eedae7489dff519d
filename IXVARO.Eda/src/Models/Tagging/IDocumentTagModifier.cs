/*
 * Declares operations that attach tags to and detach them from exception types, inventory items,
 * saved searches, import sessions and source items. It also declares queries for what is tagged
 * and operations that burn tags. Most attach and detach calls come in a single-target form and an
 * enumerable form, and several accept either a Tag object or a bare int tag id. Only the
 * inventory-id overloads of AddTag return an AddTagResults. The import-session and source-item
 * variants return an int, and the remaining attach and detach calls return nothing.
 */
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Tagging;

namespace IXVARO.Eda.Models.Tagging
{
    public interface IDocumentTagModifier
    {
        void AddTag(EdaExceptionType exceptionType, Tag tag);
        void AddTag(IXVARO.EdaData.Inventory.InventoryItem item, Tag tag);
        void AddTag(IXVARO.EdaData.Search.SavedSearch search, Tag tag);
        int AddTagToImportSessionItems(int importSessionId, int tagId);
        int AddTagToImportSessionItems(int importSessionId, Tag tag);
        int AddTagToSourceItems(IEnumerable<int> sourceIds, Tag tag);
        AddTagResults AddTag(ICollection<int> inventoryItemIds, int tagId);
        AddTagResults AddTag(ICollection<int> inventoryItemIds, Tag tag);
        void AddTag(IEnumerable<EdaExceptionType> exceptionTypes, Tag tag);
        void AddTag(IEnumerable<IXVARO.EdaData.Inventory.InventoryItem> inventoryItems, Tag tag);
        void AddTag(IEnumerable<IXVARO.EdaData.Search.SavedSearch> searches, Tag tag);
        /// <summary>
        /// Applies one set of tag ids and removes another against a saved search's results in a
        /// single call. applyToAllFamilyMembers is false unless the caller passes true.
        /// </summary>
        void BulkTagSearchResults(int savedSearchId, IEnumerable<int> tagIdsToApply, IEnumerable<int> tagIdsToRemove,
            bool applyToAllFamilyMembers = false);
        void BurnInventoryItemTags();
        void BurnTagItems(Tag tag);
        void BurnTagItems(IList<Tag> tagsToBurn);
        void BurnTagsForSearch(IXVARO.EdaData.Search.SavedSearch savedSearch);
        IList<DocTagInfo> GetDocTagInfo(IEnumerable<int> inventoryItemIds);
        IList<DocTagInfo> GetDocTagInfoForExport(int exportId);
        /// <summary>
        /// The tag parameter defaults to null, so callers may omit it.
        /// </summary>
        IList<EdaExceptionType> GetTaggedExceptionTypes(Tag tag = null);
        ICollection<int> GetTaggedSearchIds(IEnumerable<IXVARO.EdaData.Search.SavedSearch> savedSearches);
        IList<Tag> GetTags(EdaExceptionType exceptionType);
        IList<Tag> GetTags(IXVARO.EdaData.Inventory.InventoryItem item);
        IList<Tag> GetTags(IXVARO.EdaData.Search.SavedSearch search);
        bool HasUnburnedDocumentLevelTags(IXVARO.EdaData.Search.SavedSearch savedSearch);
        bool IsTagged(EdaExceptionType exceptionType);
        bool IsTagged(IXVARO.EdaData.Search.SavedSearch savedSearch);
        void RemoveTag(EdaExceptionType exceptionType, Tag tag);
        void RemoveTag(IXVARO.EdaData.Inventory.InventoryItem item, Tag tag);
        void RemoveTag(IXVARO.EdaData.Search.SavedSearch search, Tag tag);
        /// <summary>
        /// Takes a bare int tag id, while the next overload takes a Tag object. Both accept any
        /// enumerable of item ids.
        /// </summary>
        void RemoveTag(IEnumerable<int> itemIds, int tagId);
        void RemoveTag(IEnumerable<int> items, Tag tag);
        void RemoveTag(IEnumerable<EdaExceptionType> exceptionTypes, Tag tag);
        void RemoveTag(IEnumerable<IXVARO.EdaData.Inventory.InventoryItem> items, Tag tag);
        void RemoveTag(IEnumerable<IXVARO.EdaData.Search.SavedSearch> searches, Tag tag);
    }
}
