using System;
using System.Collections.Generic;
using IXVARO.Dps;
using IXVARO.Eda.Data;
using IXVARO.Eda.Search;
using IXVARO.EdaData;
using IXVARO.EdaData.Emails;
using IXVARO.EdaData.Inventory;
using IXVARO.Eda.Processes.Export;
using IndexItem = IXVARO.Eda.Search.IndexItem;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    /// <summary>
    /// Files and emails of the case as inventory items: family tree, duplicates, deletion, filters,
    /// paging and export lookups.
    /// </summary>
    public interface IInventoryItemModel
    {
        /// <summary>
        /// Gets the InventoryItem for the provided inventory item id.
        /// </summary>
        /// <param name="inventoryId">Inventory item id.</param>
        /// <returns>null, if an inventory item with the specified id was not found.</returns>
        InventoryItem GetInventoryItem(int inventoryId);

        /// <summary>
        /// Gets the InventoryItem for the specified inventory id, with the full file path associated with the item
        /// included in the InventoryItem.FullRelativePath field. 
        /// </summary>
        /// <param name="inventoryId">Inventory item id.</param>
        /// <returns>null, if an inventory item with the specified id was not found.</returns>
        InventoryItem GetInventoryItemWithFullPath(int inventoryId);

        /// <summary>
        /// Gets the InventoryItemDuplicateInfo for the provided inventory item id.
        /// </summary>
        /// <param name="inventoryId">Inventory item id.</param>
        /// <returns>null, if an inventory item duplicate  with the specified id was not found.</returns>
        InventoryItemDuplicateInfo GetDuplicateInfo(int inventoryId);

        /// <summary>
        /// Ids of items sharing this item's hash value; this is only the duplicate set, not the
        /// family.
        /// </summary>
        ICollection<int> GetDuplicateIds(int inventoryItemID);

        int GetCountOfInventoryItems();

        /// <summary>
        /// With includeEntireFamily, a family counts when any member has the state, not just
        /// matching items.
        /// </summary>
        int GetCountOfItemsWithFilterState(InventoryItemFilterState inventoryItemFilterState, bool includeEntireFamily);

        ICollection<int> GetInventoryIdsWithFilterState(InventoryItemFilterState inventoryItemFilterState, bool includeEntireFamily);

        /// <summary>
        /// Items stored in one index storage, for moving or checking an index.
        /// </summary>
        int GetCountOfItemsByIndexStorage(int indexStorageId);

        ICollection<InventoryItemIndexInfo> GetIndexInfoForIndexStorageId(int indexStorageId);

        ICollection<InventoryItemIndexInfo> GetIndexInfoForPendingDelete(int deleteId);

        /// <summary>
        /// Maps index-local ids back to inventory ids within one index storage.
        /// </summary>
        ICollection<int> GetInventoryIdsForIndexIds(int indexStorageId, IEnumerable<int> indexIds);

        /// <summary>
        /// Gets all of the parent InventoryItems of the provided item.
        /// </summary>
        /// <returns>Returns a collection of InventoryItem's.</returns>
        ICollection<InventoryItem> GetAllParentItems(InventoryItem item);

        /// <summary>
        /// Size and count totals for the whole case.
        /// </summary>
        ICollection<InventoryItemSizeAndCounts> GetAllSizesAndCounts();

        ICollection<InventoryItemTopLevelFileInfo> GetAllTopLevelFileInfo();

        /// <summary>
        /// Gets the InventoryItemTopLevelFileInfo for the provided inventory item id.
        /// </summary>
        InventoryItemTopLevelFileInfo GetTopLevelFileInfo(int inventoryId);

        /// <summary>
        /// The family of attachments around the item; a list with no attachments may come back
        /// empty.
        /// </summary>
        ICollection<InventoryItem> GetAttachmentFamily(InventoryItem item);

        /// <summary>
        /// Adds every family member of the given ids so families are never split.
        /// </summary>
        ICollection<int> ExpandFamilies(IEnumerable<int> inventoryIds);

        /// <summary>
        /// Only items whose file category is in fileCats are checked for compatibility.
        /// </summary>
        ICollection<InventoryItemEDLCompatInfo> GetEDLCompatibilityItems(IEnumerable<int> inventoryIDs, IEnumerable<int> fileCats);

        /// <summary>
        /// Cached file paths for one item; deleting the item needs these files removed too.
        /// </summary>
        ICollection<string> GetCachedFilesForDocument(int inventoryId);

        /// <summary>
        /// Cached files for everything flagged under one delete id, to be cleaned up in bulk.
        /// </summary>
        ICollection<string> GetCachedFilesForPendingDelete(int deleteId);

        /// <summary>
        /// Gets all of the InventoryItems underneath the provided directory id.
        /// </summary>
        ICollection<int> GetItemIdsinDirectory(int directoryId);

        /// <summary>
        /// Only top-level items are returned; attachments and embedded files are left out.
        /// </summary>
        ICollection<InventoryItem> GetTopLevelItemsInDirectoryOfFileTypes(int directoryId, IEnumerable<int> fileTypes);

        /// <summary>
        /// Family root ids where the family has been filtered.
        /// </summary>
        ICollection<int> GetFilteredFamilyRootIds();


        /// <summary>
        /// Gets the next deleteID, as in what the next number after the current largest Delete ID Would be.
        /// </summary>
        int GetNextDeleteId();

        /// <summary>
        /// Gets all of the descendant inventory item ids for the set of inventory item ids provided as input.
        /// </summary>
        /// <param name="inventoryItemIds">Collection of inventory item ids</param>
        ICollection<int> GetDescendantDocIds(IEnumerable<int> inventoryItemIds);

        /// <summary>
        /// Flags the documents and their descendants to be deleted by settings their delete Ids in the inventoryItemDatabase.
        /// </summary>
        /// <param name="inventoryIds">Collection of inventoryItemIds to be flagged for deletion</param>
        int FlagDocumentsAndDescendantsForDelete(IEnumerable<int> inventoryIds);

        /// <summary>
        /// Marks just the given ids, unlike FlagDocumentsAndDescendantsForDelete, so children stay
        /// put.
        /// </summary>
        int FlagDocumentsForDelete(IEnumerable<int> ids);

        /// <summary>
        /// Marks the ids under the given delete id so they can be found later by it.
        /// </summary>
        int FlagIxvaroDocumentsForDelete(IEnumerable<int> ids, int deleteId);

        /// <summary>
        /// Number of items now flagged under one delete id, for checking progress.
        /// </summary>
        int GetCountOfDocumentsMarkedForDelete(int deleteId);

        /// <summary>
        /// These two read the flagged rows so that linked stores can be cleaned in the same delete.
        /// </summary>
        ICollection<int> IxvaroIdsFromPendingDelete(int deleteId);

        ICollection<int> SourceIdsFromPendingDelete(int deleteId);

        /// <summary>
        /// Gets the collection of deleted ids with filter state indexed not filtered as a dictionary mapping the ids to their original custodian id
        /// </summary>
        IDictionary<int, int> GetDeletedDocMap(List<int> idList);

        /// <summary>
        /// Gets all of the InventoryItems in the database that have a given InventoryItem as their parent.
        /// </summary>
        /// <param name="inventoryPid">ParentId corresponding to the InventoryItem.</param>
        /// <returns>Returns a collection of InventoryItem's.</returns>
        ICollection<InventoryItem> GetItemsWithInventoryPid(int inventoryPid);

        /// <summary>
        /// Ids only, lighter than loading the items when just the ids are needed.
        /// </summary>
        ICollection<int> GetItemIdsWithInventoryPid(int inventoryPid);

        /// <summary>
        /// Gets all of the InventoryItems that have any fileType among those provided as arguments.
        /// </summary>
        /// <param name="fileTypes">the fileTypes that need to be included in the query</param>
        /// <returns>Returns a collection of InventoryItems's.</returns>
        ICollection<int> GetItemIdsOfItemsInFileTypes(IEnumerable<int> fileTypes);

        /// <summary>
        /// Gets all of the InventoryItems that are not in any of the provided FileCategories
        /// </summary>
        ICollection<int> GetItemIdsNotInFileCategories(IEnumerable<int> fileCategories);

        /// <summary>
        /// Gets the file types of the filterable items
        /// </summary>
        ICollection<int> GetFileTypesForFilterableItems();

        /// <summary>
        /// Remove all the inventoryItems with duplicate hashValues.
        /// </summary>
        ICollection<int> FilterOutDuplicatesFromList(IEnumerable<int> ids);

        /// <summary>
        /// Gets a paged collection of filterable inventory items
        /// </summary>
        /// <param name="pageNumber">The page number (indexed at 1)</param>
        /// <param name="numberOfItemsPerPage">The number of items per page in the results</param>
        /// <param name="inventoryIds">A collection of inventory ids of filterable items to fetch.</param>
        /// <returns>The collection of inventory items</returns>
        ICollection<InventoryItem> GetPagedInventoryItems(int pageNumber, int numberOfItemsPerPage, IEnumerable<int> inventoryIds);

        /// <summary>
        /// A lazy paged query over the items in one export; pending chooses items still waiting or
        /// those done.
        /// </summary>
        LazySqlQuery<InventoryItem> GetPagedInventoryItemsByExportId(int exportId, bool pending);

        /// <summary>
        /// A lazy paged query over items by OCR type and status, filtered by one value of the
        /// chosen filter type.
        /// </summary>
        LazySqlQuery<InventoryItem> GetPagedOcrItems(ICollection<int> filteredOcrTypes, byte ocrStatus, OcrFilterType ocrFilterType, int filterValueId);

        /// <summary>
        /// Gets the count of the number of rows in the DuplicateInfo field of the inventoryItems
        /// </summary>
        int GetCountOfDuplicateItems();

        /// <summary>
        /// Gets all of the InventoryItems that have a given InventoryItem as their parent.
        /// </summary>
        /// <param name="inventoryPid">ParentId corresponding to the InventoryItem.</param>
        /// <returns>Returns a collection of InventoryItem's.</returns>
        ICollection<InventoryItemFamilyInfo> GetFamilyInfoForInventoryPid(int inventoryPid);

        /// <summary>
        /// Gets all of the InventoryItems that have a given InventoryItem as their familyId.
        /// </summary>
        /// <param name="familyPid">ParentId corresponding to the InventoryItem.</param>
        /// <returns>Returns a collection of InventoryItemFamilyInfo.</returns>
        ICollection<InventoryItemFamilyInfo> GetFamilyInfoForFamilyPid(int familyPid);

        /// <summary>
        /// Gets the paged list of unique inventoryitems for the savedsearch that have the included state = true
        /// </summary>
        ICollection<InventoryItem> GetPagedInventoryItemsForSearch(int pageNumber, int numberOfItemsPerPage, int savedSearchId);

        /// <summary>
        /// Index items for everything marked included in the current search.
        /// </summary>
        ICollection<IndexItem> GetItemsIncludedSearch();

        /// <summary>
        /// Gets the InventoryId for the provided entry id and embed offset.
        /// </summary>
        int GetIDFromEntryIDAndEmbedOffset(string entryId, int embedOffset);

        /// <summary>
        /// Near-duplicate grouping for the given ids.
        /// </summary>
        ICollection<InventoryItemNearDupInfo> GetNearDupInfo(IEnumerable<int> inventoryIds);

        /// <summary>
        /// Family parent ids for the given items, so a whole family can be resolved.
        /// </summary>
        ICollection<int> GetInventoryItemFamilyParentIds(IEnumerable<int> inventoryItemIds);

        /// <summary>
        /// withFullPath also fills in the full relative path, like GetInventoryItemWithFullPath
        /// does.
        /// </summary>
        IEnumerable<InventoryItem> GetInventoryItemsByIds(IEnumerable<int> inventoryIds, bool withFullPath = false);

        /// <summary>
        /// File location details for the given ids.
        /// </summary>
        ICollection<InventoryItemFile> GetItemFileInfoForIds(IEnumerable<int> inventoryIds);

        /// <summary>
        /// Threading input for the given items.
        /// </summary>
        ICollection<EmailThreadingInventoryData> GetEmailThreadingInfoForInventoryItems(IEnumerable<int> inventoryIds);

        /// <summary>
        /// Inventory ids for item GUIDs; unknown GUIDs come back without an id.
        /// </summary>
        ICollection<int> InventoryIdsFromGuids(IEnumerable<Guid> guids);

        /// <summary>
        /// All items belonging to one custodian.
        /// </summary>
        IEnumerable<int> GetInventoryIDsForCustodian(int custodianId);

        /// <summary>
        /// All items added in one import session.
        /// </summary>
        ICollection<int> GetInventoryIDsForImportSession(int importSessionId);

        /// <summary>
        /// Gets the paged list of unique inventoryitems that are filterable and have the provided email domain
        /// </summary>
        /// <param name="domain">The email domains to filter on</param>
        ICollection<InventoryItem> GetPagedFilterableInventoryItemsByEmailDomain(int pageNumber, int numberOfItemsPerPage, string domain);

        /// <summary>
        /// Paged filterable items of one file type; page numbers start at 1 as in
        /// GetPagedInventoryItems.
        /// </summary>
        ICollection<InventoryItem> GetPagedFilterableInventoryItemsByFileType(int pageNumber, int numberOfItemsPerPage, int fileType);

        ICollection<InventoryItem> GetPagedFilterableInventoryItemsByLanguageId(int pageNumber, int numberOfItemsPerPage, int languageId);

        ICollection<InventoryItem> GetPagedFilterableInventoryItemsByDateFilter(int pageNumber, int numberOfItemsPerPage, DateTime startDate, DateTime endDate);

        ICollection<InventoryItem> GetPagedFilterableInventoryItemsByIsDuplicate(int pageNumber, int numberOfItemsPerPage);

        ICollection<InventoryItem> GetPagedFilterableInventoryItemsByIsNist(int pageNumber, int numberOfItemsPerPage);

        ICollection<InventoryItem> GetPagedFilterableInventoryItemsByCustomFileHash(int pageNumber, int numberOfItemsPerPage);

        /// <summary>
        /// Null when no item has a date, so a date filter then has nothing to bound.
        /// </summary>
        DateTime? GetMinDateFilterLowerBound();

        DateTime? GetMaxDateFilterUpperBound();

        /// <summary>
        /// True if the custodian has any indexed items, a check to make before removing the
        /// custodian.
        /// </summary>
        bool CustodianContainsIndexedDocuments(int custodianId);

        /// <summary>
        /// True if the item sits in a Lotus Notes mail store, since such items need their own
        /// handling.
        /// </summary>
        bool IsItemContainedInLotusNotesMailstore(int itemId);

        /// <summary>
        /// Sets the item's state to failed so it is not retried as if it had worked.
        /// </summary>
        void MarkItemAsFailed(int inventoryId);

        /// <summary>
        /// True when a review priority has been set on any item.
        /// </summary>
        bool IsReviewPrioritySet();

        /// <summary>
        /// ocrStatus is a byte code, the same one GetPagedOcrItems filters on.
        /// </summary>
        void SetOcrStatus(int id, byte ocrStatus);

        void UpdateLanguageIdStatus(int inventoryId, int status);

        /// <summary>
        /// Stores MD5, SHA-1 and the case hash together so duplicate checks stay consistent.
        /// </summary>
        void UpdateHashValues(int inventoryId, string md5hash, string sha1hash, string hash);

        /// <summary>
        /// Clears the data processing stored on the item so it can be processed again.
        /// </summary>
        void ResetItemData(int inventoryId);

        /// <summary>
        /// Sums size over whole families, so the total is above SizeFromInventoryIds when
        /// attachments are involved.
        /// </summary>
        long FamilySizeFromInventoryIds(IEnumerable<int> inventoryIds);

        long SizeFromInventoryIds(IEnumerable<int> inventoryIds);

        /// <summary>
        /// Counts summary rows for the given sources; use with GetPagedSummaryItems to page.
        /// </summary>
        int GetCountOfSummaryItems(IEnumerable<int> sourceIds);

        ICollection<InventoryItemCaseBrowserSummary> GetPagedSummaryItems(int pageNumber, int numberOfItemsPerPage, IEnumerable<int> sourceIds);

        /// <summary>
        /// Points the item at new OCR text and records which processing session made it.
        /// </summary>
        void UpdateOcrContent(int inventoryId, string contentFile, int procSessId);

        /// <summary>
        /// Maps inventory id to language detection status, written all at once.
        /// </summary>
        void AddLanguageIdStatuses(IDictionary<int, int> idsWithStatuses);

        /// <summary>
        /// Maps each container child to its parent id and GUID; this is the input
        /// GetParentLookupForInventoryIds needs.
        /// </summary>
        IDictionary<int, Tuple<int, Guid>> GetContainerParentLookup();

        /// <summary>
        /// Parent GUIDs and path for each id, worked out with the container lookup; exportId 0
        /// means the export is not used.
        /// </summary>
        IDictionary<int, Tuple<Guid, Guid, Guid, string>> GetParentLookupForInventoryIds(IEnumerable<int> inventoryIds, IDictionary<int, Tuple<int, Guid>> containerParentLookup, int exportId = 0);

        /// <summary>
        /// Groups the ids under the chosen key and sorts them one way, ready for review batches.
        /// </summary>
        IEnumerable<InventoryItemIdGroupItemObject> GroupAndSortInventoryItemIds(IEnumerable<int> inventoryItemIds, InventoryItemIdGroupSort inventoryItemIdGroupSort, BatchSortDirection batchSortDirection);

        /// <summary>
        /// Updates family filter flags for the items one processing session touched.
        /// </summary>
        void UpdateFamilyFilterables(int procSessId);

        /// <summary>
        /// A checksum over the analyzed inventory, compared to see if the analysis has changed.
        /// </summary>
        int GetInventoryAnalyzedChecksum();

        int GetTotalCustomFileHashItems();

        int GetCountOfDuplicateParentItems();

        /// <summary>
        /// Every item whose hash is in the given list, with its duplicate details.
        /// </summary>
        ICollection<InventoryItemExtendedDuplicateInfo> GetDuplicatesForHashes(IEnumerable<string> hashes);

        ICollection<int> GetInventoryParentIdsWithFileTypes(IEnumerable<int> fileTypes);

        ICollection<int> GetFileTypesForFilteredFamilies();

        ICollection<InventoryItemWithParent> GetItemsWithFileCategories(IEnumerable<int> fileCategories);

        ICollection<int> GetDateFilteredSearchableItemIds(DateTime startDate, DateTime endDate);

        /// <summary>
        /// Only items with content come back, so language detection can run on them.
        /// </summary>
        ICollection<InventoryItemLanguageIdentificationInfo> GetItemsWithContent(IEnumerable<int> inventoryIDs);

        /// <summary>
        /// Gets all of the ArchiveExportables from the case database
        /// </summary>
        /// <param name="archiveCategories">Identifies documents that are archives</param>
        /// <param name="forensicImageCategories">Identifies documents that are forensic images</param>
        ICollection<ArchiveExportable> GetArchiveExportables(IEnumerable<int> archiveCategories, IEnumerable<int> forensicImageCategories);

        /// <summary>
        /// Updates the digest/GUID (used for Intake and MD5 hashing, etc.) for a re-processed document.
        /// EDOCS/EMAILS are always processed. So we would like to have a clear identifier as to whether a document
        /// is already present or not when an update/upgrade happens. This ensures that.
        /// </summary>
        void SaveIdentifierInfoForReprocessedDocs(IEnumerable<int> inventoryIds);
        /// <summary>
        /// Gives the item a new GUID and returns it; earlier references to the old GUID no longer
        /// match.
        /// </summary>
        Guid UpdateGuidForReprocessedDocument(int inventoryId);

        /// <summary>
        /// Gives a batch writer for language states; its Complete must be called at the end.
        /// </summary>
        IInventoryItemLanguageIdStatusBatchModel GetLanguageIdStatusBatchAdder();
    }
}
