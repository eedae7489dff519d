/*
 * Wraps an IEdaTaggingModel and adds a virtual "untagged" tag with ID -1 on top of it; the virtual
 * tag exists only in this wrapper. Members that must not act on the virtual tag call
 * ValidateTagIsNotUntaggedTag first, which throws InvalidTagException before the wrapped model is
 * reached. Listing and lookup members insert or resolve the virtual tag themselves, and item
 * queries for ID -1 are redirected to the wrapped model's untagged-item query. All other members
 * pass their arguments straight through. The static constructor builds the shared tag and messages
 * once, before first use.
 */
using System.Collections.Generic;
using System.Linq;
using IXVARO.EdaData;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Search;
using IXVARO.EdaData.Tagging;
using IXVARO.Eda.Models.Tagging;

namespace IXVARO.Eda.Tagging
{
    public class UntaggedTagModelDecorator : IUntaggedTagModelDecorator
    {
        /// <summary>
        /// Sentinel ID -1. IsUntagged, GetTag and the validators compare against it, so any stored
        /// tag with ID -1 would be treated as the virtual one.
        /// </summary>
        internal static readonly int UntaggedTagId;
        internal static readonly string UntaggedTagName;

        /// <summary>
        /// All real work is delegated here. It is set once in the constructor and not checked for
        /// null, so a null model fails with NullReferenceException on the first delegated call.
        /// </summary>
        private readonly IEdaTaggingModel WrappedTagModel;

        /// <param name="edaTaggingModel">The model to wrap with untagged tag logic. Must not be an instance of UntaggedModel, 
        /// since we need to maintain loose coupling</param>
        public UntaggedTagModelDecorator(IEdaTaggingModel edaTaggingModel)
        {
            WrappedTagModel = edaTaggingModel;
        }

        /// <summary>
        /// The name must be assigned before UntaggedTag is built, because the Tag is created from
        /// UntaggedTagName; reversing the order would create it with a null name.
        /// </summary>
        static UntaggedTagModelDecorator()
        {
            UntaggedTagId = -1;
            UntaggedTagName = "[Untagged Documents]";

            AddUntaggedTagErrorMessage = "Tagging an item with the Untagged Tag is not allowed.";
            DeleteUntaggedTagErrorMessage = "The Untagged tag cannot be deleted.";
            RemovedUntaggedTagErrorMessage = "Removing the Untagged tag from an item is an invalid request.";

            // This single shared instance is returned by GetTag, GetAllTags and GetTagsForExport.
            // ID and Description are settable, so a change made by one caller is seen by every
            // later caller.
            UntaggedTag = new Tag(UntaggedTagName)
            {
                ID = UntaggedTagId,
                Description = "This tag represents all documents that do not have a tag."
            };
        }

        private static Tag UntaggedTag { get; }

        private static readonly string AddUntaggedTagErrorMessage;
        private static readonly string DeleteUntaggedTagErrorMessage;
        private static readonly string RemovedUntaggedTagErrorMessage;

        /// <summary>
        /// Static, so callers can test an ID without an instance; it returns true only for -1.
        /// </summary>
        public static bool IsUntagged(int tagId)
        {
            return tagId == UntaggedTagId;
        }

        public void AddTag(EdaExceptionType exceptionType, Tag tag)
        {
            ValidateTagIsNotUntaggedTag(tag, AddUntaggedTagErrorMessage);
            WrappedTagModel.AddTag(exceptionType, tag);
        }

        public void AddTag(InventoryItem item, Tag tag)
        {
            ValidateTagIsNotUntaggedTag(tag, AddUntaggedTagErrorMessage);
            WrappedTagModel.AddTag(item, tag);
        }

        public void AddTag(SavedSearch search, Tag tag)
        {
            ValidateTagIsNotUntaggedTag(tag, AddUntaggedTagErrorMessage);
            WrappedTagModel.AddTag(search, tag);
        }

        /// <summary>
        /// ID-based overloads check the raw ID, so a -1 is rejected even without a Tag object.
        /// </summary>
        public int AddTagToImportSessionItems(int importSessionId, int tagId)
        {
            ValidateTagIsNotUntaggedTag(tagId, AddUntaggedTagErrorMessage);
            return WrappedTagModel.AddTagToImportSessionItems(importSessionId, tagId);
        }

        public int AddTagToImportSessionItems(int importSessionId, Tag tag)
        {
            ValidateTagIsNotUntaggedTag(tag, AddUntaggedTagErrorMessage);
            return WrappedTagModel.AddTagToImportSessionItems(importSessionId, tag);
        }

        public int AddTagToSourceItems(IEnumerable<int> sourceIds, Tag tag)
        {
            ValidateTagIsNotUntaggedTag(tag, AddUntaggedTagErrorMessage);
            return WrappedTagModel.AddTagToSourceItems(sourceIds, tag);
        }

        public AddTagResults AddTag(ICollection<int> inventoryItemIds, int tagId)
        {
            ValidateTagIsNotUntaggedTag(tagId, AddUntaggedTagErrorMessage);
            return WrappedTagModel.AddTag(inventoryItemIds, tagId);
        }

        public AddTagResults AddTag(ICollection<int> inventoryItemIds, Tag tag)
        {
            ValidateTagIsNotUntaggedTag(tag, AddUntaggedTagErrorMessage);
            return WrappedTagModel.AddTag(inventoryItemIds, tag);
        }

        public void AddTag(IEnumerable<EdaExceptionType> exceptionTypes, Tag tag)
        {
            ValidateTagIsNotUntaggedTag(tag, AddUntaggedTagErrorMessage);
            WrappedTagModel.AddTag(exceptionTypes, tag);
        }

        public void AddTag(IEnumerable<InventoryItem> items, Tag tag)
        {
            ValidateTagIsNotUntaggedTag(tag, AddUntaggedTagErrorMessage);
            WrappedTagModel.AddTag(items, tag);
        }

        public void AddTag(IEnumerable<SavedSearch> searches, Tag tag)
        {
            ValidateTagIsNotUntaggedTag(tag, AddUntaggedTagErrorMessage);
            WrappedTagModel.AddTag(searches, tag);
        }

        public void BulkTagSearchResults(int savedSearchId, IEnumerable<int> tagIdsToApply, IEnumerable<int> tagIdsToRemove, bool applyToAllFamilyMembers = false)
        {
            WrappedTagModel.BulkTagSearchResults(savedSearchId, tagIdsToApply, tagIdsToRemove, applyToAllFamilyMembers);
        }

        public void BurnInventoryItemTags()
        {
            WrappedTagModel.BurnInventoryItemTags();
        }

        public void BurnTagItems(Tag tag)
        {
            WrappedTagModel.BurnTagItems(tag);
        }

        public void BurnTagItems(IList<Tag> tagsToBurn)
        {
            WrappedTagModel.BurnTagItems(tagsToBurn);
        }

        public void BurnTagsForSearch(SavedSearch savedSearch)
        {
            WrappedTagModel.BurnTagsForSearch(savedSearch);
        }

        public Tag CreateTag(string tagName)
        {
            return WrappedTagModel.CreateTag(tagName);
        }

        /// <summary>
        /// Returns the wrapped model's AddBulkTagInfo summary unchanged.
        /// </summary>
        public AddBulkTagInfo CreateTags(IEnumerable<string> tagNames)
        {
            return WrappedTagModel.CreateTags(tagNames);
        }

        public void DeleteTag(int tagId)
        {
            ValidateTagIsNotUntaggedTag(tagId, DeleteUntaggedTagErrorMessage);
            WrappedTagModel.DeleteTag(tagId);
        }

        public void DeleteTag(Tag tag)
        {
            ValidateTagIsNotUntaggedTag(tag, DeleteUntaggedTagErrorMessage);
            WrappedTagModel.DeleteTag(tag);
        }

        public void DeleteTags(IEnumerable<int> tagIds)
        {
            // Materializes the IDs once, so the validation pass and the wrapped DeleteTags see the
            // same sequence. Every ID is checked before anything is deleted, so a single -1 aborts
            // the whole call.
            var tagList = tagIds.ToList();
            foreach (var id in tagList)
            {
                ValidateTagIsNotUntaggedTag(id, DeleteUntaggedTagErrorMessage);
            }
            WrappedTagModel.DeleteTags(tagList);
        }

        public void DeleteTags(IEnumerable<Tag> tags)
        {
            // Same pattern as the ID overload; a null element throws NullReferenceException in the
            // validator before any deletion.
            var list = tags.ToList();
            foreach (var tag in list)
            {
                ValidateTagIsNotUntaggedTag(tag, DeleteUntaggedTagErrorMessage);
            }
            WrappedTagModel.DeleteTags(list);
        }

        public IList<Tag> GetAllTags()
        {
            // Inserts the virtual tag at index 0 of the list the wrapped model returns; for
            // example, [A, B] becomes [Untagged, A, B]. A read-only IList throws
            // NotSupportedException on Insert.
            var refreshedTags = WrappedTagModel.GetAllTags();
            refreshedTags.Insert(0, UntaggedTag);
            return refreshedTags;
        }

        [System.Obsolete("Do not use for now - still a work in progress.")]
        public IList<TagInfo> GetAllTagsInfo()
        {
            return WrappedTagModel.GetAllTagsInfo();
        }

        public ICollection<Tag> GetDistinctTagsForExportOrderByName(int exportId)
        {
            return WrappedTagModel.GetDistinctTagsForExportOrderByName(exportId);
        }

        public IList<DocTagInfo> GetDocTagInfo(IEnumerable<int> inventoryItemIds)
        {
            return WrappedTagModel.GetDocTagInfo(inventoryItemIds);
        }

        public IList<DocTagInfo> GetDocTagInfoForExport(int exportId)
        {
            return WrappedTagModel.GetDocTagInfoForExport(exportId);
        }

        public int GetGroupTagsChecksum()
        {
            return WrappedTagModel.GetGroupTagsChecksum();
        }

        public ICollection<InventoryItemTag> GetInventoryItemTagsForExport(int exportId)
        {
            return WrappedTagModel.GetInventoryItemTagsForExport(exportId);
        }

        public Tag GetTag(int tagId)
        {
            // Answers the sentinel ID locally without calling the wrapped model; every other ID is
            // delegated.
            return tagId == UntaggedTag.ID ? UntaggedTag : WrappedTagModel.GetTag(tagId);
        }

        public Tag GetTag(string tagName)
        {
            // A stored tag named "[Untagged Documents]" is shadowed, because lookups by that name
            // always return the virtual tag.
            return tagName == UntaggedTag.Name ? UntaggedTag : WrappedTagModel.GetTag(tagName);
        }

        public IList<EdaExceptionType> GetTaggedExceptionTypes(Tag tag = null) 
        {
            return WrappedTagModel.GetTaggedExceptionTypes(tag);
        }

        public IList<int> GetTaggedFamilyInventoryItemIds(int tagId)
        {
            return WrappedTagModel.GetTaggedFamilyInventoryItemIds(tagId);
        }

        public int GetTaggedFamilyInventoryItemIdsCount(IEnumerable<int> tagIds)
        {
            return WrappedTagModel.GetTaggedFamilyInventoryItemIdsCount(tagIds);
        }

        public IList<int> GetTaggedInventoryItemIds(int tagId)
        {
            // For ID -1 the wrapped model's untagged-item query answers instead, so the virtual
            // tag acts as a tag holding every document that has no tag.
            return tagId == UntaggedTag.ID
                ? WrappedTagModel.GetUntaggedInventoryItemIds()
                : WrappedTagModel.GetTaggedInventoryItemIds(tagId);
        }

        public IList<int> GetTaggedInventoryItemIds(Tag tag)
        {
            // Goes through the int overload so the -1 redirect applies; a null tag throws
            // NullReferenceException.
            return GetTaggedInventoryItemIds(tag.ID);
        }

        public IList<int> GetTaggedInventoryItemIds(ICollection<int> tagId)
        {
            // Unlike the single-ID overload, this passes the IDs straight through with no redirect
            // for -1.
            return WrappedTagModel.GetTaggedInventoryItemIds(tagId);
        }

        public int GetTaggedInventoryItemIdsCount(IEnumerable<int> sourceIds)
        {
            return WrappedTagModel.GetTaggedInventoryItemIdsCount(sourceIds);
        }

        public ICollection<int> GetTaggedSearchIds(IEnumerable<SavedSearch> savedSearches)
        {
            return WrappedTagModel.GetTaggedSearchIds(savedSearches);
        }

        public IList<int> GetTaggedTopLevelInventoryItemIds(int tagId)
        {
            return WrappedTagModel.GetTaggedTopLevelInventoryItemIds(tagId);
        }

        [System.Obsolete("Do not use for now - still a work in progress.")]
        public TagInfo GetTagInfo(int tagId)
        {
            // Rejects ID -1 with its own message before delegating.
            ValidateTagIsNotUntaggedTag(tagId, "Cannot retrieve information about untagged documents.");
            return WrappedTagModel.GetTagInfo(tagId);
        }

        public IList<Tag> GetTags(EdaExceptionType exceptionType)
        {
            return WrappedTagModel.GetTags(exceptionType);
        }

        public IList<Tag> GetTags(InventoryItem item)
        {
            return WrappedTagModel.GetTags(item);
        }

        public IList<Tag> GetTags(SavedSearch search)
        {
            return WrappedTagModel.GetTags(search);
        }

        public ICollection<Tag> GetTags(IEnumerable<int> tagIds)
        {
            return WrappedTagModel.GetTags(tagIds);
        }

        public IEnumerable<InventoryItemTag> GetTagsForDocuments(IEnumerable<int> inventoryIdsInBatch)
        {
            return WrappedTagModel.GetTagsForDocuments(inventoryIdsInBatch);
        }

        public IList<Tag> GetTagsForExport(int exportId)
        {
            // Like GetAllTags, it places the virtual tag first in the list the wrapped model
            // returns.
            var items = WrappedTagModel.GetTagsForExport(exportId);
            items.Insert(0, UntaggedTag);
            return items;
        }

        public IList<int> GetUntaggedInventoryItemIds()
        {
            // Called directly, and also reached through GetTaggedInventoryItemIds when the ID is
            // -1.
            return WrappedTagModel.GetUntaggedInventoryItemIds();
        }

        public bool HasUnburnedDocumentLevelTags(SavedSearch savedSearch)
        {
            return WrappedTagModel.HasUnburnedDocumentLevelTags(savedSearch);
        }

        public bool IsTagged(EdaExceptionType exceptionType)
        {
            return WrappedTagModel.IsTagged(exceptionType);
        }

        public bool IsTagged(SavedSearch savedSearch)
        {
            return WrappedTagModel.IsTagged(savedSearch);
        }

        public void RemoveTag(EdaExceptionType exceptionType, Tag tag)
        {
            ValidateTagIsNotUntaggedTag(tag, RemovedUntaggedTagErrorMessage);
            WrappedTagModel.RemoveTag(exceptionType, tag);
        }

        public void RemoveTag(InventoryItem item, Tag tag)
        {
            ValidateTagIsNotUntaggedTag(tag, RemovedUntaggedTagErrorMessage);
            WrappedTagModel.RemoveTag(item, tag);
        }

        public void RemoveTag(SavedSearch search, Tag tag)
        {
            ValidateTagIsNotUntaggedTag(tag, RemovedUntaggedTagErrorMessage);
            WrappedTagModel.RemoveTag(search, tag);
        }

        /// <summary>
        /// Checks the raw ID before the wrapped model removes it from the listed items.
        /// </summary>
        public void RemoveTag(IEnumerable<int> items, int tagId)
        {
            ValidateTagIsNotUntaggedTag(tagId, RemovedUntaggedTagErrorMessage);
            WrappedTagModel.RemoveTag(items, tagId);
        }

        public void RemoveTag(IEnumerable<int> items, Tag tag)
        {
            WrappedTagModel.RemoveTag(items, tag);
        }

        public void RemoveTag(IEnumerable<EdaExceptionType> exceptionTypes, Tag tag)
        {
            ValidateTagIsNotUntaggedTag(tag, RemovedUntaggedTagErrorMessage);
            WrappedTagModel.RemoveTag(exceptionTypes, tag);
        }

        public void RemoveTag(IEnumerable<InventoryItem> items, Tag tag)
        {
            ValidateTagIsNotUntaggedTag(tag, RemovedUntaggedTagErrorMessage);
            WrappedTagModel.RemoveTag(items, tag);
        }

        public void RemoveTag(IEnumerable<SavedSearch> searches, Tag tag)
        {
            ValidateTagIsNotUntaggedTag(tag, RemovedUntaggedTagErrorMessage);
            WrappedTagModel.RemoveTag(searches, tag);
        }

        public Tag RenameTag(int tagId, string newTagName)
        {
            // Only the sentinel ID is blocked; any new name passes through to the wrapped model.
            ValidateTagIsNotUntaggedTag(tagId, $"Untagged Tag cannot be renamed.");
            return WrappedTagModel.RenameTag(tagId, newTagName);
        }

        public void UpdateTagCounts()
        {
            WrappedTagModel.UpdateTagCounts();
        }

        /// <summary>
        /// The single gate for all guarded members: it throws InvalidTagException with the caller's
        /// message when the ID is -1 and otherwise returns without effect.
        /// </summary>
        private static void ValidateTagIsNotUntaggedTag(int tagId, string errorMsg)
        {
            if (tagId == UntaggedTagId)
            {
                throw new InvalidTagException(errorMsg);
            }
        }

        /// <summary>
        /// Reads tag.ID, so a null tag throws NullReferenceException here before the wrapped model
        /// is called.
        /// </summary>
        private static void ValidateTagIsNotUntaggedTag(Tag tag, string errorMsg)
        {
            ValidateTagIsNotUntaggedTag(tag.ID, errorMsg);
        }
    }
}
