using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using VELMELIA.GenUtils.Extensions;
using IXVARO.Eda.SavedSearches;
using IXVARO.Eda.Tagging;
using IXVARO.Eda.Util;
using IXVARO.EdaData;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Search;
using IXVARO.EdaData.Tagging;
using IXVARO.EdaRepository.CaseRepos;
using Microsoft.Practices.EnterpriseLibrary.Common.Utility;

namespace IXVARO.Eda.Models.Tagging
{
    /// <summary>
    /// Provides methods for tagging items and searches and working with existing tags.
    /// </summary>            
    internal sealed class EdaTaggingModel : IEdaTaggingModel, ITagModifier, IDocumentTagModifier, ITagDataRetriever
    {
        private readonly IEdaCase EdaCase;
        private readonly ITagRepository TagRepository;
        private const int MaxTagLength = 50;

        public EdaTaggingModel(ITagRepository tagRepository, IEdaCase edaCase)
        {
            TagRepository = tagRepository;
            EdaCase = edaCase;
        }

        private int MaxTags => EdaCase.Properties.MaxTags;

        /// <summary>
        /// Adds a tag to a given exception type.
        /// </summary>
        public void AddTag(EdaExceptionType exceptionType, Tag tag)
        {
            AddTag(new[]
            {
                exceptionType
            }, tag);
        }

        /// <summary>
        /// Adds a tag to a given inventory item.
        /// </summary>
        public void AddTag(InventoryItem item, Tag tag)
        {
            AddTag(new[]
            {
                item
            }, tag);
        }

        /// <summary>
        /// Adds a tag to a given saved search.
        /// </summary>
        public void AddTag(SavedSearch search, Tag tag)
        {
            AddTag(new[]
            {
                search
            }, tag);
        }

        /// <summary>
        /// This is used by the client to add a tag to a collection of inventory items.
        /// </summary>
        public AddTagResults AddTag(ICollection<int> inventoryItemIds, int tagId)
        {
            var tag = GetTag(tagId);

            // The tag has to exist before anything is written; an unknown ID throws instead of
            // reaching the repository.
            if (tag == null)
            {
                throw new InvalidTagException("A tag with the supplied ID does not exist: " + tagId);
            }

            // Like AddTag(ICollection<int>, Tag), this path marks dependent saved
            // searches as out of date.
            return AddTag(inventoryItemIds, tag);
        }

        /// <summary>
        /// Adds a tag to a collection of items.
        /// </summary>
        public AddTagResults AddTag(ICollection<int> inventoryItems, Tag tag)
        {
            var results = TagRepository.AddTagToInventoryItems(inventoryItems, tag);
            // Saved searches that depend on this tag are marked stale after the write so their
            // results are rebuilt.
            EdaCase.SavedSearches.SetSearchesOutOfDate(tag.ID);

            return results;
        }

        /// <summary>
        /// Adds a tag to a collection of exception tyes.
        /// </summary>
        public void AddTag(IEnumerable<EdaExceptionType> exceptions, Tag tag)
        {
            var exceptionTypeInfos = exceptions.Select(x =>
                new ExceptionTypeInfo((int) x, x.ToString()));

            TagRepository.AddTagToExceptionTypes(exceptionTypeInfos, tag);
            EdaCase.SavedSearches.SetSearchesOutOfDate(tag.ID);
        }

        /// <summary>
        /// Adds a tag to a collection of items.
        /// </summary>
        public void AddTag(IEnumerable<InventoryItem> inventoryItems, Tag tag)
        {
            AddTag(inventoryItems.Select(x => x.Id).ToList(), tag);
        }

        /// <summary>
        /// Adds a tag to a collection of saved searches.
        /// </summary>
        public void AddTag(IEnumerable<SavedSearch> searches, Tag tag)
        {
            TagRepository.AddTagToSearches(searches.Select(x => x.ID), tag);
            EdaCase.SavedSearches.SetSearchesOutOfDate(tag.ID);
        }

        /// <summary>
        /// Adds a tag to a table that will persist a tag to inventory items
        /// when an import session has successfully finished
        /// </summary>
        public int AddTagToImportSessionItems(int importSessionId, int tagId)
        {
            var tag = GetTag(tagId);
            // Same check as AddTag(ICollection<int>, int), written with a throw expression.
            var targetTag = tag ?? throw new InvalidTagException($"A tag with the supplied ID does not exist: {tagId}");
            return AddTagToImportSessionItems(importSessionId, targetTag);
        }

        /// <summary>
        /// Adds a tag to a table that will persist a tag to inventory items
        /// when an import session has successfully finished
        /// </summary>
        public int AddTagToImportSessionItems(int importSessionId, Tag tag)
        {
            var results = TagRepository.AddTagToImportSessionItems(importSessionId, tag);
            // Counts are recalculated only when rows were added, which avoids a full pass over
            // every tag when nothing changed.
            if (results > 0)
                UpdateTagCounts();

            return results;
        }

        /// <summary>
        /// Adds a tag to the items of the given sources.
        /// </summary>
        public int AddTagToSourceItems(IEnumerable<int> sourceIds, Tag tag)
        {
            var result = TagRepository.AddTagToSourceItems(sourceIds, tag);
            if (result > 0)
                UpdateTagCounts();
            return result;
        }

        /// <summary>
        /// Tag and/or Untag the results of a saved search.
        /// </summary>
        public void BulkTagSearchResults(int savedSearchId, IEnumerable<int> tagIdsToApply, IEnumerable<int> tagIdsToRemove, bool applyToAllFamilyMembers = false)
        {
            TagRepository.BulkTagSearchResults(savedSearchId, tagIdsToApply, tagIdsToRemove, applyToAllFamilyMembers);

            // Each tag ID found in both lists is marked once; both sequences are enumerated again
            // here after the repository call.
            tagIdsToApply.Union(tagIdsToRemove).ForEach(tagId =>
            {
                EdaCase.SavedSearches.SetSearchesOutOfDate(tagId);
            });
        }


        /// <summary>
        /// This backfills the grouptag database with inventory group tags where the additional exception was identified after the tag was created.
        /// </summary>       
        public void BurnInventoryItemTags()
        {
            var inventoryGroupTags = TagRepository.GetAllInventoryGroupTags();
            // Returns early when no group tags exist, which avoids loading every tag.
            if (!inventoryGroupTags.Any())
            {
                return;
            }

            foreach (Tag tag in GetAllTags())
            {
                var groupTags = inventoryGroupTags.Where(x => x.TagID == tag.ID).ToList();
                if (groupTags.Any())
                {
                    var currentInventoryItemIDs = GetInventoryItemIDs(groupTags);
                    var burnedInventoryIDs = TagRepository.GetInventoryItemTags(tag.ID).Select(x => x.InventoryItemID).ToList();
                    // Only items not already burned for this tag are passed on, so running the
                    // method again adds no duplicates.
                    var itemsToBurn = currentInventoryItemIDs.Except(burnedInventoryIDs);

                    //Find tags that have not been populated in the group tag database, and populate them.
                    TagRepository.BurnInventoryItemTags(itemsToBurn, tag.ID);
                }
            }
        }

        /// <summary>
        /// Stores all inventory items of the given tag in the burned tags table.
        /// </summary>
        public void BurnTagItems(Tag tag)
        {
            BurnTagItems(new[] {tag});
        }

        /// <summary>
        /// Stores all inventory items in the burned tags table.
        /// </summary>
        public void BurnTagItems(IList<Tag> tagsToBurn)
        {
            TagRepository.BurnTagItems(tagsToBurn);
        }

        /// <summary>
        /// Calls the repository method to burn the tags for the given saved search.
        /// </summary>                
        public void BurnTagsForSearch(SavedSearch savedSearch)
        {
            TagRepository.BurnTagsForSearch(savedSearch.ID);
        }

        /// <summary>
        /// Creates a tag with the specified name.
        /// </summary>
        public Tag CreateTag(string tagName)
        {

            // Trimming and validating happen before the limit check, so a blank or non-ASCII name
            // fails with EmptyTagNameException even when the case is already full.
            tagName = ConvertToValidTagName(tagName);
            ValidateMaxTagsNotExceeded();

            return TagRepository.CreateTag(tagName);
        }

        /// <summary>
        /// This is used by the client to create a bunch of tags at once. This method was created <remarks>unfortunately</remarks>
        /// because we need to be able to indicate to the user how many tags were successfully created throughout the Eda 
        /// application, which means we must limit the number of operations performed on the DB.
        /// </summary>
        public AddBulkTagInfo CreateTags(IEnumerable<string> tagNames)
        {
            // Materialized once because the input is read three times below; a lazy source would
            // otherwise be enumerated repeatedly.
            var unfilteredTagNames = tagNames.ToList();

            //this trims the strings and returns a set where leading and trailing spaces were removed
            var tagNameSet = unfilteredTagNames.Select(t =>
                            t.Trim().Length > MaxTagLength ? t.Trim().Substring(0, MaxTagLength) : t.Trim()).Distinct(StringComparer.InvariantCultureIgnoreCase)
                            .Where(x => x.Length != 0)
                            .ToList();

            //this counts how many tags were cut because they were > MaxTagLength. It excludes blank tags because blank tags are tracked separately
            var tagsCutOffFromMaxLength = unfilteredTagNames.Where(t => t.Length > MaxTagLength).Select(t => t.Substring(0, MaxTagLength)).Distinct(StringComparer.InvariantCultureIgnoreCase).Count();

            //Get all existing tags and exclude them from the tagNames collection. Only insert into the DB tags that don't already exist.
            var existingTagNames = GetAllTags().Select(x => x.Name).ToList();
            // Existing names are matched with the default case-sensitive Contains, unlike the
            // case-insensitive Distinct above, so "Privileged" and "privileged" both count as new
            // here when only one of them exists.
            var tagsToBeCreated = tagNameSet.Where(x => !existingTagNames.Contains(x)).ToList();

            //This makes sure these tags meet all the requirements such as being standard ASCII or a non-empty tag name.
            tagsToBeCreated.ForEach(ValidateTagName);

            //The tags that weren't added out of selected tags because they already existed
            var tagsAlreadyExist = unfilteredTagNames.Count - tagsToBeCreated.Count;

            //If the current number of tags is already at the max, then don't try to insert anymore. Just return back that
            //all the tags were cut off because of the tag limit. This also covers the case where all the tags in the tagNames
            //collection already exist and can't be added anyway.
            if (existingTagNames.Count >= MaxTags || tagsToBeCreated.Count == 0)
            {
                // Nothing is written in this branch; the second value reports every remaining
                // candidate as rejected by the limit, and is zero when every name already existed.
                return new AddBulkTagInfo(0, tagsToBeCreated.Count, tagsCutOffFromMaxLength, tagsAlreadyExist, MaxTagLength, MaxTags);
            }

            //Find out how many tags to be created need to be removed so the new tags can be inserted without going over the limit.
            var tagsRejectedBecauseOverTagLimit = tagsToBeCreated.Count + existingTagNames.Count - MaxTags;
            if (tagsRejectedBecauseOverTagLimit < 0)
            {
                tagsRejectedBecauseOverTagLimit = 0;
            }
            else
            {
                //Subtract out the number of rejected tags from the tags to be created. Remove the rejected ones because these ones were added first.
                tagsToBeCreated = tagsToBeCreated.Take(tagsToBeCreated.Count - tagsRejectedBecauseOverTagLimit).ToList();
            }

            //List of all tags actually created. CreateTags creates the new tags and returns a list of only the tags that were created.
            var tagsCreatedList = TagRepository.CreateTags(tagsToBeCreated);

            // The created count comes from the repository's result, not from the request, so names
            // the repository skips are not counted as created.
            return new AddBulkTagInfo(tagsCreatedList.Count, tagsRejectedBecauseOverTagLimit,
                tagsCutOffFromMaxLength, tagsAlreadyExist, MaxTagLength, MaxTags);
        }

        /// <summary>
        /// Deletes the single tag specified.
        /// </summary>
        public void DeleteTag(int tagId)
        {
            DeleteTags(new[] {tagId});
        }

        /// <summary>
        /// Deletes the single tag specified.
        /// </summary>
        public void DeleteTag(Tag tag)
        {
            DeleteTags(new[] {tag.ID});
        }

        /// <summary>
        /// Deletes one or more tags given the specified tag IDs.
        /// </summary>
        public void DeleteTags(IEnumerable<int> tagIds)
        {
            // An empty input returns before the repository is called; the sequence is enumerated
            // again by ToList, so a one-time enumerable would lose its first element.
            if (!tagIds.Any())
            {
                return;
            }

            var deletedTags =
                TagRepository.DeleteTags(tagIds.ToList());
            // One helper is shared by every deleted tag, so dependency lookups are not rebuilt for
            // each tag.
            var dependancyHelper = new SavedSearchDependancyHelper(EdaCase, true);
            foreach (var deletedTag in deletedTags)
            {
                // Only the tags that the repository reports as deleted are used, not every
                // requested ID.
                EdaCase.SavedSearches.SetSearchesOutOfDate(deletedTag.ID, dependancyHelper);
            }
        }

        /// <summary>
        /// Deletes one or more tags given the specified tags.
        /// </summary>
        public void DeleteTags(IEnumerable<Tag> tags)
        {
            DeleteTags(tags.Select(x => x.ID).ToList());
        }

        /// <summary>
        /// Gets all tags from the case.
        /// </summary>
        public IList<Tag> GetAllTags()
        {
            return TagRepository.GetAllTags();
        }

        /// <summary>
        /// This method calls the repository to get all tag info that is necessary to get to build up all the tags in the tags
        /// module.
        /// </summary>
        public IList<TagInfo> GetAllTagsInfo()
        {
            return TagRepository.GetAllTagsInfo();
        }

        /// <summary>
        /// This method calls the repository method to get only the tags that are assigned to items within the export
        /// identified, ordered by name.
        /// </summary>        
        public ICollection<Tag> GetDistinctTagsForExportOrderByName(int exportId)
        {
            return TagRepository.GetDistinctTagsForExportOrderByName(exportId);
        }

        /// <summary>
        /// Retrieves the tag info for all tags that have been applied to the given inventory item IDs.
        /// </summary>        
        public IList<DocTagInfo> GetDocTagInfo(IEnumerable<int> inventoryItemIds)
        {
            return TagRepository.GetDocTagInfo(inventoryItemIds);
        }

        /// <summary>
        /// Gets the tag information for an export given the export Id.
        /// </summary>
        public IList<DocTagInfo> GetDocTagInfoForExport(int exportId)
        {
            return TagRepository.GetDocTagInfoForExport(exportId);
        }

        /// <summary>
        /// Gets the group tags check sum to determine if the inventory item tags need to be burned.
        /// </summary>
        public int GetGroupTagsChecksum()
        {
            return TagRepository.GetGroupTagsChecksum();
        }

        /// <summary>
        /// This method Calls the repository method to returns all inventory item tags that are included in the export set
        /// </summary>        
        public ICollection<InventoryItemTag> GetInventoryItemTagsForExport(int exportId)
        {
            return TagRepository.GetInventoryItemTagsForExport(exportId);
        }

        /// <summary>
        /// Gets a tag with the supplied tag ID.
        /// </summary>
        public Tag GetTag(int tagId)
        {
            return TagRepository.GetTag(tagId);
        }

        /// <summary>
        /// Gets a tag with the supplied tag name.
        /// </summary>
        public Tag GetTag(string tagName)
        {
            return TagRepository.GetTag(tagName);
        }

        /// <summary>
        /// This method calls the repository method to get all exception types that have the specified tag. If a tag is
        /// not specified it will return exception types that have any tags (one or more, doesn't matter which). The
        /// main usage for this method is to get the exception types to be displayed in the "Messages" tab in the Tags
        /// module.
        /// </summary>
        public IList<EdaExceptionType> GetTaggedExceptionTypes(Tag tag = null)
        {
            // The repository returns names, and each must match an EdaExceptionType member or
            // Enum.Parse throws.
            return TagRepository.GetTaggedExceptionTypes(tag).Select(x => (EdaExceptionType) Enum.Parse(typeof(EdaExceptionType), x)).ToList();
        }

        /// <summary>
        /// Gets all the inventory items ids that are part of a family for the given tag id.
        /// </summary>        
        public IList<int> GetTaggedFamilyInventoryItemIds(int tagId)
        {
            return TagRepository.GetTaggedFamilyInventoryItemIds(tagId);
        }

        /// <summary>
        /// This method calls the repository to get all inventory item from all families for the given tag ids.
        /// </summary>
        public int GetTaggedFamilyInventoryItemIdsCount(IEnumerable<int> tagIds)
        {
            return TagRepository.GetTaggedFamilyInventoryItemIdsCount(tagIds);
        }

        /// <summary>
        /// Gets all inventory items that have been tagged with the specified tag ID.
        /// </summary>
        public IList<int> GetTaggedInventoryItemIds(int tagId)
        {
            return GetTaggedInventoryItemIds(new[]
            {
                tagId
            });
        }

        /// <summary>
        /// Gets all inventory items that have been tagged with the specified tag ID.
        /// </summary>
        public IList<int> GetTaggedInventoryItemIds(Tag tag)
        {
            return GetTaggedInventoryItemIds(tag.ID);
        }

        /// <summary>
        /// Gets all inventory item ids based on the passed in collection of tag ids.
        /// </summary>
        public IList<int> GetTaggedInventoryItemIds(ICollection<int> tagIds)
        {
            return TagRepository.GetTaggedInventoryItemIds(tagIds);
        }

        /// <summary>
        /// This method Calls the repository to get count of all tagged inventory item ids filtering on the source Ids. 
        /// </summary>
        public int GetTaggedInventoryItemIdsCount(IEnumerable<int> sourceIds)
        {
            return TagRepository.GetTaggedInventoryItemIdsCount(sourceIds);
        }

        /// <summary>
        /// Gets the IDs of the given saved searches that have been tagged.
        /// </summary>
        public ICollection<int> GetTaggedSearchIds(IEnumerable<SavedSearch> savedSearches)
        {
            return TagRepository.GetTaggedSearchIds(savedSearches.Select(x => x.ID).ToList());
        }

        /// <summary>
        /// Gets all the top level (parent inventory items) inventory items ids that are part of a family for the given tag id.
        /// </summary>                
        public IList<int> GetTaggedTopLevelInventoryItemIds(int tagId)
        {
            return TagRepository.GetTaggedTopLevelInventoryItemIds(tagId);
        }

        /// <summary>
        /// Gets information on the tag specified.
        /// </summary>        
        public TagInfo GetTagInfo(int tagId)
        {
            return TagRepository.GetTagInfo(tagId);
        }

        /// <summary>
        /// Gets all tags that have been tagged on the exception type specified.
        /// </summary>
        public IList<Tag> GetTags(EdaExceptionType exceptionType)
        {
            return TagRepository.GetTagsForExceptionType((int) exceptionType);
        }

        /// <summary>
        /// Gets all tags that have been tagged on the inventory item specified.
        /// </summary>
        public IList<Tag> GetTags(InventoryItem item)
        {
            return TagRepository.GetTagsForInventoryItem(item.Id);
        }

        /// <summary>
        /// Gets all tags that have been tagged on the saved search specified.
        /// </summary>
        public IList<Tag> GetTags(SavedSearch search)
        {
            return TagRepository.GetTagsForSavedSearch(search.ID);
        }

        /// <summary>
        /// This method calls the repository method to get tags from a collection of tag IDs. The reason this is a collection
        /// is because the loading of all the data from the external tag queries needs to be limited to a certain amount for performance.
        /// </summary>
        public ICollection<Tag> GetTags(IEnumerable<int> tagIds)
        {
            return TagRepository.GetTags(tagIds);
        }


        /// <summary>
        /// Gets tag ids applied to documents in the given list of inventory ids.
        /// </summary>
        public IEnumerable<InventoryItemTag> GetTagsForDocuments(IEnumerable<int> inventoryIdsInBatch)
        {
            // Return IEnumerable because only iterated, not inserted into
            return TagRepository.GetTagsForDocuments(inventoryIdsInBatch);
        }

        /// <summary>
        /// This method calls the repository method to return all tags representing the tags that are assigned to items within the export specified.
        /// </summary>                
        public IList<Tag> GetTagsForExport(int exportId)
        {
            // The case's long timeout is passed because this export query is expected to run
            // longer than the default.
            return TagRepository.GetTagsForExport(exportId, EdaCase.Properties.LongCommandTimeout);
        }

        /// <summary>
        /// Gets all untagged top level item IDs. (where top level item is a loose file or email parent.)
        /// </summary>        
        public IList<int> GetUntaggedInventoryItemIds()
        {
            var taggedIds = new List<int>();
            foreach (Tag tag in GetAllTags())
            {
                // One query per tag; an item carrying several tags is added more than once, and
                // Except below removes the duplicates.
                taggedIds.AddRange(GetTaggedInventoryItemIds(tag.ID));
            }

            // The result holds only filtered family roots that carry no tag at all.
            return
                EdaCase.InventoryItemModel.GetFilteredFamilyRootIds().Except(taggedIds).ToList();
        }

        /// <summary>
        /// Determines whether or not a saved search has any unburned document-level tags.
        /// </summary>
        public bool HasUnburnedDocumentLevelTags(SavedSearch savedSearch)
        {
            return TagRepository.HasUnburnedDocumentLevelTags(savedSearch.ID);
        }

        public bool IsTagged(EdaExceptionType exceptionType)
        {
            return TagRepository.IsExceptionTypeTagged((int)exceptionType);
        }

        /// <summary>
        /// Determines whether or not a saved search is tagged. Used for document family considerations.
        /// </summary>
        public bool IsTagged(SavedSearch savedSearch)
        {
            return TagRepository.IsSavedSearchTagged(savedSearch.ID);
        }

        /// <summary>
        /// Removes a tag from the given exception type.
        /// </summary>
        public void RemoveTag(EdaExceptionType exceptionType, Tag tag)
        {
            RemoveTag(new[] {exceptionType}, tag);
        }

        /// <summary>
        /// Removes a tag from the given inventory item.
        /// </summary>
        public void RemoveTag(InventoryItem item, Tag tag)
        {
            RemoveTag(new[] {item}, tag);
        }

        /// <summary>
        /// Removes a tag from the given saved search.
        /// </summary>
        public void RemoveTag(SavedSearch search, Tag tag)
        {
            RemoveTag(new[] {search}, tag);
        }

        /// <summary>
        /// This method removes tags from inventory items given the specified inventory item ids and tag id
        /// </summary>        
        public void RemoveTag(IEnumerable<int> itemIds, int tagId)
        {
            var tag = GetTag(tagId);

            if (tag == null)
            {
                throw new InvalidTagException("A tag with the supplied ID does not exist: " + tagId);
            }

            // The tag has to exist before removal; an unknown ID throws before anything is
            // changed.
            TagRepository.RemoveTag(itemIds, tag);

            EdaCase.SavedSearches.SetSearchesOutOfDate(tag.ID);
        }

        /// <summary>
        /// Removes a tag from the collection of items specified. This method calls the repository method to do the actual removal
        /// and add an entry into the TagHistory table.
        /// </summary>        
        public void RemoveTag(IEnumerable<int> items, Tag tag)
        {
            TagRepository.RemoveTag(items, tag);
            EdaCase.SavedSearches.SetSearchesOutOfDate(tag.ID);
        }


        /// <summary>
        /// Removes a tag from a collection of exception types.
        /// </summary>
        public void RemoveTag(IEnumerable<EdaExceptionType> exceptionTypes, Tag tag)
        {
            var exceptionTypeInfos = exceptionTypes.Select(x =>
                new ExceptionTypeInfo((int) x, x.ToString()));

            TagRepository.RemoveTag(exceptionTypeInfos, tag);
            EdaCase.SavedSearches.SetSearchesOutOfDate(tag.ID);
        }

        /// <summary>
        /// Removes a tag from a collection of items.
        /// </summary>
        public void RemoveTag(IEnumerable<InventoryItem> items, Tag tag)
        {
            // Left lazy; the projection runs when the repository enumerates it.
            var itemIds = items.Select(x => x.Id);
            RemoveTag(itemIds, tag);
        }

        /// <summary>
        /// Removes a tag from a collection of saved searches.
        /// </summary>
        public void RemoveTag(IEnumerable<SavedSearch> searches, Tag tag)
        {
            TagRepository.RemoveTagFromSearches(searches.Select(x => x.ID), tag);
            EdaCase.SavedSearches.SetSearchesOutOfDate(tag.ID);
        }

        /// <summary>
        /// Renames a tag.
        /// </summary>
        public Tag RenameTag(int tagId, string newTagName)
        {
            // Renaming uses the same trim, ASCII check and 50-character cut as creation, but does
            // not check the tag limit.
            newTagName = ConvertToValidTagName(newTagName);
            return TagRepository.RenameTag(tagId, newTagName);
        }

        /// <summary>
        /// Calls the repository method to update all tag counts (count, size, familyCount, and familySize).
        /// </summary>        
        public void UpdateTagCounts()
        {
            var inventoryFileSizeHelper = new InventoryFileSizeHelper(EdaCase);
            var itemsPerFamily = EdaCase.InventoryItemModel.GetFilteredFamilyRootIds();

            IList<Tag> updatedTags = new List<Tag>();
            // Tags are handled in ID order so that the batch passed to UpdateTagsCounts has a
            // stable order between runs.
            foreach (var tag in TagRepository.GetAllTags().OrderBy(t => t.ID))
            {
                var allTaggedItems = GetTaggedInventoryItemIds(tag.ID);
                // Count covers every tagged item, while CountFiltered, family count and sizes use
                // only tagged items that are also filtered family roots.
                var library = itemsPerFamily.Intersect(allTaggedItems).ToList();

                var count = allTaggedItems.Count;
                var countFiltered = library.Count;

                var familyCount = inventoryFileSizeHelper.GetFamilyCount(library);
                var size = inventoryFileSizeHelper.GetSize(library);
                var familySize = inventoryFileSizeHelper.GetFamilySize(library);

                // Tag is copied with a with-expression, so the instances returned by GetAllTags
                // are left unchanged; only the copies are written back.
                var modifiedTag = tag with {
                    Count = count,
                    CountFiltered = countFiltered,
                    FamilyCount = familyCount,
                    Size = size,
                    FamilySize = familySize
                };
                updatedTags.Add(modifiedTag);
            }

            TagRepository.UpdateTagsCounts(updatedTags);
        }

        /// <summary>
        /// Converts a tag name to a valid string by trimming it and cutting it to the max length.
        /// </summary>
        private static string ConvertToValidTagName(string tagName)
        {
            // Validation runs on the trimmed but untruncated name, so a name longer than
            // MaxTagLength is accepted and then cut to 50 characters; a null name throws here.
            tagName = tagName.Trim();
            ValidateTagName(tagName);
            tagName = tagName.Length > MaxTagLength ? tagName.Substring(0, MaxTagLength) : tagName;
            return tagName;
        }

        /// <summary>
        /// Throws an exception if the passed-in tag name isn't a valid tag name (non-empty and standard ascii).
        /// </summary>
        private static void ValidateTagName(string tagName)
        {
            // One exception type covers both the empty and the non-ASCII case, so callers cannot
            // tell the two apart by type.
            if (tagName.Length == 0 || !tagName.IsStandardASCII())
            {
                throw new EmptyTagNameException("Tag names cannot be empty and can only contain ASCII characters.");
            }
        }

        /// <summary>
        /// Gets a list of inventory item IDs, given inventory group tag information. The group tags need to be assessed to validate if the tag is an exception type or saved search tag.
        /// </summary>
        private IEnumerable<int> GetInventoryItemIDs(IList<InventoryGroupTag> inventoryGroupTags)
        {
            List<int> currentInventoryItemIDs = new List<int>();
            var groupIDs = inventoryGroupTags.Where(x => x.GroupType == InventoryGroupTagType.Search)
                       .Select(x => x.GroupID).ToList();
            var skip = 0;
            var searchIDs = new List<int>();
            // Group IDs are sent 1000 at a time to keep each query's parameter list bounded; the
            // loop ends on the first empty batch, so an empty list makes no calls.
            while (groupIDs.Skip(skip).Take(1000).ToList() is var searchQueryBatch && searchQueryBatch.Any())
            {
                skip = skip + searchQueryBatch.Count;
                var currentSearchIDs = EdaCase.SavedSearchModel.GetSearchIdsForUndeletedSearches(searchQueryBatch);
                searchIDs.AddRange(currentSearchIDs);
                // Deduplication runs after each batch, so the same search reached through several
                // group tags is looked up only once in the next loop.
                searchIDs = searchIDs.Distinct().ToList();
            }

            skip = 0;
            // The results of undeleted searches are read in batches of 1000 as well; deleted
            // searches were removed above, so their items are not burned.
            while (searchIDs.Skip(skip).Take(1000).ToList() is var inventoryBatch && inventoryBatch.Any())
            {
                skip = skip + inventoryBatch.Count;
                var inventoryIDs = EdaCase.SavedSearchModel.GetInventoryIdsFromSearchesResults(inventoryBatch);
                currentInventoryItemIDs.AddRange(inventoryIDs);
                currentInventoryItemIDs = currentInventoryItemIDs.Distinct().ToList();
            }

            foreach (var queryTag in inventoryGroupTags.Where(x => x.GroupType == InventoryGroupTagType.ExceptionQuery))
            {
                // GroupName has to be the exact name of an EdaExceptionType member; any other
                // value makes Enum.Parse throw and aborts the whole burn.
                EdaExceptionType groupType = (EdaExceptionType)Enum.Parse(typeof(EdaExceptionType), queryTag.GroupName);
                currentInventoryItemIDs.AddRange(EdaCase.ExceptionsModel.GetInventoryIDsForExceptionType(groupType));
            }
            return currentInventoryItemIDs.Distinct().ToArray();
        }

        /// <summary>
        /// Determine if creating new tag would go above maximum number of tags.
        /// </summary>
        private void ValidateMaxTagsNotExceeded()
        {
            // The count is read separately from the later insert, so two concurrent creations can
            // both pass this check when one slot is left.
            if ((TagRepository.GetTagCount() + 1) > MaxTags)
            {
                throw new MaxTagsExceededException("The maximum allowable number of tags (" + MaxTags +
                                                   ") has been exceeded.");
            }
        }
    }
}
