using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData;
using IXVARO.EdaData.Inventory;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    /// <summary>
    /// Contract for reading and changing the case inventory: collected items, their families and
    /// parents, duplicate and filter state, OCR and language status, and the flags used by the
    /// delete queue. Every member takes or returns inventory item IDs as ints. Most members work on
    /// the whole case or on one source, so callers pass IDs and never open connections themselves.
    /// </summary>
    public interface IInventoryItemRepository
    {
        /// <summary>
        /// Adds a set of language id statuses to the Inventory Item records with the specified IDs
        /// </summary>
        /// <param name="idsWithStatuses">Each item keyed by Inventory Item ID and with a value being the language id status</param>
        void AddLanguageIdStatuses(IDictionary<int, int> idsWithStatuses);

        /// <summary>
        /// Whether or not an item is contained in a Lotus Notes mailstore
        /// </summary>
        /// <param name="itemId">Inventory item ID of object in question</param>
        /// <param name="lotusNotesFileType">The file type for Lotus Notes.</param>
        /// <returns></returns>
        bool IsItemContainedInLotusNotesMailstore(int itemId, int lotusNotesFileType);

        /// <summary>
        /// Reports whether any inventory item owned by the given custodian has been indexed. The
        /// answer comes from stored item data, so it depends only on the custodian ID passed in.
        /// </summary>
        bool CustodianContainsIndexedDocuments(int custodianId);

        /// <summary>
        /// Removes the single inventory item with the given ID. Family members, cached files and
        /// queue entries are not covered by this signature, so callers that need them must deal
        /// with them separately.
        /// </summary>
        void DeleteInventoryItem(int inventoryItemId);

        /// <summary>
        /// Takes a set of inventory IDs and returns them together with the other members of their
        /// families. Because whole families come back, the result can be larger than the input and
        /// may hold IDs the caller never passed.
        /// </summary>
        ICollection<int> ExpandFamilies(IEnumerable<int> inventoryIds);

        /// <summary>
        /// Gets the sum of the file sizes for the inventory ids passed in as well as their family items
        /// </summary>
        /// <returns>sum of file size of items in inventoryIndexIds and their family items</returns>
        /// <param name="inventoryIds">list of inventory ids to get the sum of the file sizes of</param>
        long FamilySizeFromInventoryIds(IEnumerable<int> inventoryIds);

        /// <summary>
        /// Given a set of inventory ids, filter out those that are representative of duplicates or rescanned non-root
        /// documents.
        /// </summary>
        /// <param name="ids">List of inventory ids</param>
        /// <returns>List of unique ids</returns>
        ICollection<int> FilterOutDuplicatesFromList(IEnumerable<int> ids);

        /// <summary>
        /// Flags items referenced by the ids in the list for deletion
        /// </summary>
        /// <param name="ids">Ids to be flagged</param>
        int FlagDocumentsForDelete(IEnumerable<int> ids);

        /// <summary>
        /// 	Flags items referenced by the ids in the list for deletion
        /// </summary>
        /// <param name="ids">Ids to be flagged</param>
        /// <param name="deleteId">The delete for which we're flagging the documents.</param>
        void FlagIxvaroDocumentsForDelete(IEnumerable<int> ids, int deleteId);

        /// <summary>
        /// Gets all the different file types in the inventory
        /// </summary>
        /// <returns>ID list of all file types present</returns>
        ICollection<int> GetAllFileTypesInInventory();

        /// <summary>
        /// Get all the inventory items in the current case
        /// </summary>
        /// <returns>ID list of all items in inventory</returns>
        ICollection<int> GetAllInventoryItemIDs();

        /// <summary>
        /// Recursively gets all the parent items of an item
        /// </summary>
        /// <param name="item">The item who's parents we wish to get</param>
        /// <returns>A list of all the item's parents</returns>
        ICollection<InventoryItem> GetAllParentItems(InventoryItem item);

        /// <summary>
        /// Gets all the sizes and counts of each family, including the totals
        /// </summary>
        /// <returns>A collection of sizes and counts</returns>
        ICollection<InventoryItemSizeAndCounts> GetAllSizesAndCounts();

        /// <summary>
        /// Obtains the sizes and counts for all the families
        /// </summary>
        /// <returns>A collection of size and counts</returns>
        ICollection<InventoryItemSizeAndCounts> GetCountsAndSizesForAllFamilies();

        /// <summary>
        /// Obtains all the top level files that are currently in the inventory, including file size data, if needed
        /// </summary>
        /// <returns>A collection of top level files</returns>
        ICollection<InventoryItemTopLevelFileInfo> GetAllTopLevelFileInfo();

        /// <summary>
        /// Gets a list of inventory items that were a parent to an attachment, are marked as export items and were
        /// dropped because of the export folder type selected.
        /// </summary>
        /// <param name="archiveCategories">The file categories that are "archives"</param>
        /// <param name="forensicImageCategories">The file categories that are "forensic images"</param>
        /// <returns>A collection of inventory items containing the className, parentIds and familyPid</returns>
        ICollection<InventoryItemExportFileInfo> GetArchiveExportables(IEnumerable<int> archiveCategories, IEnumerable<int> forensicImageCategories);

        /// <summary>
        /// Gets all the items belonging to an attachment family
        /// </summary>
        /// <param name="familyPid">Family PID of the attachment family</param>
        /// <returns>A collection of items</returns>
        ICollection<InventoryItem> GetAttachmentFamilyUsingFamilyPid(int familyPid);

        /// <summary>
        /// Gets all the file paths of cached files belonging to a certain inventory item
        /// </summary>
        /// <param name="inventoryId">Inventory Id of item</param>
        /// <returns>A collection of file paths of cached files</returns>
        ICollection<string> GetCachedFilesForDocument(int inventoryId);

        /// <summary>
        /// Retrieves cached file paths in a pending delete.
        /// </summary>
        /// <param name="deleteId">The ID of the pending delete.</param>
        /// <returns>Cached file paths.</returns>
        ICollection<string> GetCachedFilesForPendingDelete(int deleteId);

        /// <summary>
        /// (IW-115): Builds a lookup dictionary of container item IDs to that container's parent's ID and explode ID.
        /// </summary>
        /// <returns>The lookup dictionary.</returns>
        IDictionary<int, Tuple<int, Guid>> GetContainerParentLookup();

        /// <summary>
        /// Gets all the count of children items for a source
        /// </summary>
        /// <param name="sourceId">ID of the source to get the children count for</param>
        /// <returns>A collection of source ids and child counts</returns>
        ICollection<int> GetCountOfChildrenForSource(int sourceId);

        /// <summary>
        /// Returns the count of documents marked for deletion in a particular deletion record.
        /// </summary>
        /// <param name="deleteId">ID of the deletion record.</param>
        /// <returns>The count of marked documents.</returns>
        int GetCountOfDocumentsMarkedForDelete(int deleteId);

        /// <summary>
        /// Gets the count of documents indentified as duplicates
        /// </summary>
        /// <returns>Count of duplicates</returns>
        int GetCountOfDuplicateItems();

        /// <summary>
        /// Gets a count of duplicate items that are parent items
        /// </summary>
        /// <returns>The count in the db</returns>
        int GetCountOfDuplicateParentItems();

        /// <summary>
        /// Get the count for the number of families in a source
        /// </summary>
        /// <param name="sourceId">The ID of the source to get the count for</param>
        /// <returns>A collection of source ids and counts of families</returns>
        ICollection<int> GetCountOfFamiliesForSource(int sourceId);

        /// <summary>
        /// Gets the count of inventory items for the whole case
        /// </summary>
        /// <returns>The count of inventory items</returns>
        int GetCountOfInventoryItems();

        /// <summary>
        /// Obtains a count of items in inventory that are not a container type
        /// </summary>
        /// <param name="withContent">Content only or no content only items</param>
        /// <param name="containerFileTypes">List of the file types that are containers.</param>
        /// <returns>A count of the specified items</returns>
        int GetCountOfInventoryItemsExcludingContainers(bool withContent, IEnumerable<int> containerFileTypes);

        /// <summary>
        /// Counts the inventory items whose index data points at the given index storage ID. An ID
        /// that no item uses gives a count of zero.
        /// </summary>
        int GetCountOfItemsByIndexStorage(int indexStorageId);

        /// <summary>
        /// Gets the count of items with the specified source ID.
        /// </summary>
        /// <param name="sourceId">Source that we're getting the count of.</param>
        /// <returns>The number of items.</returns>
        int GetCountOfItemsBySourceId(int sourceId);

        /// <summary>
        /// Get the count of how many inventory items are in a filter state.
        /// </summary>
        /// <param name="inventoryItemFilterState">Filter state we're looking for.</param>
        /// <param name="includeEntireFamily">Whether or not to include the entire family.</param>
        /// <returns>Count of filter states specified.</returns>
        int GetCountOfItemsWithFilterState(InventoryItemFilterState inventoryItemFilterState, bool includeEntireFamily);

        /// <summary>
        /// Gets the total count of items at each level in the inventory
        /// </summary>
        /// <returns>List of the totals at each level</returns>
        /// <param name="sourceId">The ID of the source we need to get the level count for</param>
        ICollection<int> GetCountOfLevelsForSource(int sourceId);

        /// <summary>
        /// Gets a count of all the inventory items with mail extractor as the containerFileType
        /// </summary>
        /// <param name="sourceId">ID of the source to get the count of mailstores for</param>
        /// <returns>A collection of the source ids and mailstore counts</returns>
        ICollection<int> GetCountOfMailStoresForSource(int sourceId);

        /// <summary>
        /// Get the count of all the items that have a parent pid the same as the item id for a source
        /// </summary>
        /// <param name="sourceId">ID of source to get count for</param>
        /// <returns>The count of items</returns>
        int GetCountOfParentsForSource(int sourceId);

        /// <summary>
        /// Gets the count of items to use in the case browser in admin
        /// </summary>
        /// <param name="sourceIds">The IDs to get the count for</param>
        /// <returns>The count of case browser summary items</returns>
        int GetCountOfSummaryItems(IEnumerable<int> sourceIds);

        /// <summary>
        /// Gets the custodian id that belongs to the given inventory item IDs.
        /// </summary>
        /// <param name="inventoryItemIds">IDs to get the custodian ID for</param>
        /// <returns>The list of custodian IDs</returns>
        ICollection<int> GetCustodianIds(IEnumerable<int> inventoryItemIds);

        /// <summary>
        /// Returns a collection of searchable item ids that fit into the date filter range
        /// </summary>
        /// <param name="startDate">The date filter's lower bound</param>
        /// <param name="endDate">The date filter's upper bound</param>
        /// <returns>Collection of searchable inventory item ids belonging to this date range</returns>
        ICollection<int> GetDateFilteredSearchableItemIds(DateTime startDate, DateTime endDate);

        /// <summary>
        /// Constructs a mapping of previously deleted Inventory Item IDs (REF) to the corresponding Inventory Item ID 
        /// (lost or rbln document).
        /// </summary>
        /// <param name="idList">List of previously deleted REF document IDs.</param>
        /// <returns>Dictionary mapping { previously deleted Inventory Item ID : corresponding lost or rbln document ID }.</returns>
        IDictionary<int, int> GetDeletedDocMap(IEnumerable<int> idList);

        /// <summary>
        /// Retrieves a collection of all descendant doc IDs, including the original doc IDs.
        /// </summary>
        /// <param name="inventoryItemIds">This ids to try to get all descended IDs.</param>
        /// <returns>Collection of all discovered doc IDs.</returns>
        ICollection<int> GetDescendantDocIds(IEnumerable<int> inventoryItemIds);

        /// <summary>
        /// Gets the inventory item data for all items necessary to the Document Timeline Report
        /// </summary>
        /// <param name="startDate">The start date of the report's date filter</param>
        /// <param name="endDate">The end date of the report's date filter</param>
        /// <param name="useDateRange">Whether or not a date range is specified</param>
        /// <param name="ignoreFileTypes">A set of file types to ignore</param>
        /// <returns></returns>
        ICollection<InventoryItemDocumentTimelineReportData> GetDocumentTimelineReportData(DateTime startDate,
            DateTime endDate, bool useDateRange, IEnumerable<int> ignoreFileTypes);

        /// <summary>
        /// Deprecated method but now used by the viewer and reports
        /// </summary>
        /// <returns>The duplicate ids.</returns>
        ICollection<int> GetDuplicateIds(int inventoryItemID);

        /// <summary>
        /// Retreive information about duplicates.
        /// </summary>
        /// <param name="inventoryId">Inventory Id to get duplicate hash for.</param>
        /// <returns>Duplicate info on the item.</returns>
        InventoryItemDuplicateInfo GetDuplicateInfo(int inventoryId);

        /// <summary>
        /// Fetches duplicate info for each inventory item with one of the given hashes.
        /// </summary>
        /// <param name="hashes">List of hashes.</param>
        /// <returns>Collection of info for matching inventory items.</returns>
        ICollection<InventoryItemExtendedDuplicateInfo> GetDuplicatesForHashes(IEnumerable<string> hashes);

        /// <summary>
        /// Returns an edoc family if an item is a forensic image.
        /// </summary>
        /// <param name="item">The item to determine whether or not it is a forensic image.</param>
        /// <returns>If the item is a forensic image it will return the edoc family.</returns>
        ICollection<InventoryItem> GetEdocForensicImageFamilyItems(InventoryItem item);

        /// <summary>
        /// Returns InventoryItemEmailV14Data values that reflect the results of the e-mail threading analysis.
        /// </summary>
        /// <param name="inventoryIds">Inventory Ids to check the email info for.</param>
        /// <returns>List of all relevant email threading data</returns>
        ICollection<EmailThreadingInventoryData> GetEmailThreadingInfoForInventoryItems(IEnumerable<int> inventoryIds);

        /// <summary>
        /// Returns the attachment group for the given inventory ids v14
        /// </summary>
        /// <param name="familyPid">The family pid to fetch all items for</param>
        /// <returns>List of all family items</returns>
        ICollection<InventoryItemFamilyInfo> GetFamilyInfoForFamilyPid(int familyPid);

        /// <summary>
        /// Fetches the item with the specified ID, plus all other items sharing its family PID.
        /// </summary>
        /// <param name="inventoryPid">The inventory item ID of the inventory item.</param>
        /// <returns>The collection of family members.</returns>
        ICollection<InventoryItemFamilyInfo> GetFamilyInfoForInventoryPid(int inventoryPid);

        /// <summary>
        /// Returns all the filenames for items with a specific family pid.
        /// </summary>
        /// <param name="familyPid">The family pid to find all the items with.</param>
        /// <returns>A collection of filenames.</returns>
        ICollection<string> GetFilenamesForFamily(int familyPid);

        /// <summary>
        /// Gets the list of filetypes for items that would sensibly be Searchable. Excludes (e.g.) Navigators
        /// </summary>
        /// <returns>Collection of the FileTypeKeys</returns>
        ICollection<int> GetFileTypesForFilterableItems();

        /// <summary>
        /// Gets the file types of items that are part of a filtered document family
        /// </summary>
        /// <returns>A collection of all the file types</returns>
        ICollection<int> GetFileTypesForFilteredFamilies();

        /// <summary>
        /// Returns the Ids of inventory items that are filtered and the root item in their file family
        /// </summary>
        /// <returns>Collection of ids matching the above criteria</returns>
        ICollection<int> GetFilteredFamilyRootIds();

        /// <summary>
        /// Returns the first item in the case
        /// </summary>
        /// <returns>First inventory item</returns>
        InventoryItem GetFirstItem();

        /// <summary>
        /// Gets the inventory items associated with a custodian that the import session
        /// was marked as the last message.
        /// </summary>
        /// <param name="custodianId">The ID of the custodian to get the documents for</param>
        /// <param name="importSessionId">The last message import session id for the given custodian</param>
        /// <returns>A collection of inventory items</returns>
        ICollection<InventoryItem> GetGapAnalysisData(int custodianId, int importSessionId);

        /// <summary>
        /// Gets the inventory items associated with a custodian that have a null SentDate and
        /// ReceivedDate and is an email and not an attachment.
        /// </summary>
        /// <param name="custodianId">The ID of the custodian to get the documents for</param>
        /// <param name="importSessionId">The last message import session id for the given custodian</param>
        /// <returns>A collection of inventory items</returns>
        ICollection<InventoryItem> GetGapAnalysisDataNullDates(int custodianId, int importSessionId);

        /// <summary>
        /// Gets the list of items that can have EDL triggered at export time to get the proper THREADID, ATTACHMENTPARENTIDNAME, and ATTACHMENTLEVEL values
        /// </summary>
        /// <param name="inventoryIDs">List of items to get the values for</param>
        /// <param name="fileCats">The list of mail extractor file categories to filter out</param>
        /// <returns>Collection of the info for the values</returns>
        ICollection<InventoryItemEDLCompatInfo> GetEDLCompatibilityItems(IEnumerable<int> inventoryIDs, IEnumerable<int> fileCats);

        /// <summary>
        /// Getst the inventory id based on the EntryId and EmbedOffset
        /// </summary>
        /// <param name="entryId">The entry id found in the DocInfo Alternate ID field</param>
        /// <param name="embedOffset">The embed offset found in the DocInfo Alternate ID field</param>
        /// <returns>The inventory id or -1</returns>
        int GetIDFromEntryIDAndEmbedOffset(string entryId, int embedOffset);

        /// <summary>
        /// Get a specific piece of information about all indexed family items
        /// </summary>
        /// <returns>Database query results with inventory and index IDs</returns>
        ICollection<InventoryItemIndexInfo> GetIndexInfoForFilteredFamilies();

        /// <summary>
        /// Get a specific piece of information about all indexed items
        /// </summary>
        /// <param name="indexStorageId">Target index</param>
        /// <returns>Database query results with inventory and index IDs</returns>
        ICollection<InventoryItemIndexInfo> GetIndexInfoForIndexStorageId(int indexStorageId);

        /// <summary>
        /// Gets indexed items for documents marked for deletion in given delete ID.
        /// </summary>
        /// <param name="deleteId">The delete ID.</param>
        /// <returns>Database query results with inventory and index IDs.</returns>
        ICollection<InventoryItemIndexInfo> GetIndexInfoForPendingDelete(int deleteId);

        /// <summary>
        /// Returns the sum of the inventory item records' AnalyzeChecksum column.
        /// </summary>
        /// <returns>The sum of the AnalyzeChecksum field.</returns>
        int GetInventoryAnalyzedChecksum();

        /// <summary>
        /// Returns the sum of the inventory item records' DateExaminerFlags__c column.
        /// </summary>
        /// <returns>The sum of the DateExaminerFlags__c field.</returns>
        int GetInventoryChecksum();

        /// <summary>
        /// Returns a list of all inventory item IDs excluding those inventory items that match the given list of file
        /// types.
        /// </summary>
        /// <param name="fileTypesToExclude">File types that should be excluded.</param>
        /// <returns>List of inventory item IDs.</returns>
        ICollection<int> GetInventoryIdsExcludingFileTypes(IEnumerable<int> fileTypesToExclude);

        /// <summary>
        /// Gets the inventory item ids associated with a custodian
        /// </summary>
        /// <param name="custodianId">The ID of the custodian to get the inventory item ids for.</param>
        /// <returns>A collection of inventory item ids</returns>
        ICollection<int> GetInventoryIDsForCustodian(int custodianId);

        /// <summary>
        /// Gets the inventory item IDs for inventory items that belong to a specific import session.
        /// </summary>
        /// <param name="importSessionId">The import session for which to obtain inventory items.</param>
        /// <returns>A collection of inventory item IDs</returns>
        ICollection<int> GetInventoryIDsForImportSession(int importSessionId);

        /// <summary>
        /// Obtains all inventory item IDs greater than zero that match the given index storage ID and lower and upper
        /// index IDs.
        /// </summary>
        /// <param name="indexStorageId">Index storage ID.</param>
        /// <param name="indexIds">Index IDs to filter on.</param>
        /// <returns>List of IDs.</returns>
        ICollection<int> GetInventoryIdsForIndexIds(int indexStorageId, IEnumerable<int> indexIds);

        /// <summary>
        /// Get a list of inventory items with a specific filter state. Or best attempt at trying to find out
        /// the filter state on the level of search engine and document viewer. Does not determine the state by
        /// a filter being applied on upper natives through settings (such as the embedded filter)
        /// </summary>
        /// <param name="inventoryItemFilterState">Filter state to search for.</param>
        /// <param name="includeEntireFamily">Whether or not to include the entire family.</param>
        /// <returns>A collection of inventory ids with that contain content viewables.</returns>
        ICollection<int> GetInventoryIdsWithFilterState(InventoryItemFilterState inventoryItemFilterState, bool includeEntireFamily);

        /// <summary>
        /// Loads the full inventory item record for a single ID.
        /// </summary>
        InventoryItem GetInventoryItem(int inventoryId);

        /// <summary>
        /// Gets a collection of InventoryItem IDs where the custodian name exactly matches the given string.
        /// </summary>
        /// <param name="custodianName">The custodian name to match on.</param>
        /// <returns>The collection of IDs</returns>
        ICollection<int> GetInventoryItemIdsWithCustodianName(string custodianName);

        /// <summary>
        /// Gets a collection of InventoryItem IDs where the custodian name starts with the given string.
        /// </summary>
        /// <param name="custodianNameStartsWith">The string that the custodian name must start with.</param>
        /// <returns>The collection of IDs</returns>
        ICollection<int> GetInventoryItemIdsWithCustodianNameStartsWith(string custodianNameStartsWith);

        /// <summary>
        /// Returns the parent IDs of items passed in as a list
        /// </summary>
        /// <param name="inventoryItemIds">IDs to get the parent IDs for</param>
        /// <returns>A collection of inventory item IDs</returns>
        ICollection<int> GetInventoryItemParentIds(IEnumerable<int> inventoryItemIds);

        /// <summary>
        /// Obtains a number of inventory items based on the given IDs for ranking.
        /// </summary>
        /// <param name="inventoryIds">Collection of Inventory IDs which we will extract inventory items for</param>
        /// <returns>A list of inventory items</returns>
        ICollection<InventoryItem> GetInventoryItemsByIds(IEnumerable<int> inventoryIds);

        /// <summary>
        /// Returns a list of parent inventory Ids based on what was passed in.
        /// </summary>
        /// <param name="fileTypes">List of the file types to check</param>
        /// <returns>List of inventory IDs</returns>
        ICollection<int> GetInventoryParentIdsWithFileTypes(IEnumerable<int> fileTypes);

        /// <summary>
        /// Returns a single item from inventory that has the massive long composite name
        /// </summary>
        /// <param name="compositeOrFilename">Contains composite name</param>
        /// <returns>The item with the composite name or null if not found</returns>
        InventoryItem GetItemByCompositeOrFilename(string compositeOrFilename);

        /// <summary>
        /// Gets an item with the inventory with an exact match to the name passed in
        /// </summary>
        /// <param name="filename">Filename to look for</param>
        /// <returns>The entire item found</returns>
        InventoryItem GetItemByFilename(string filename);

        /// <summary>
        /// Gets the items who's composite name match the file IDs passed in. Because the composite name could return
        /// several objects, we need to get a list of file infos
        /// </summary>
        /// <param name="inventoryIds">IDs to get the data for.</param>
        /// <returns>A collection of inventory item file infos</returns>
        ICollection<InventoryItemFile> GetItemFileInfoForIds(IEnumerable<int> inventoryIds);

        /// <summary>
        /// Gets a list of items with the given file type
        /// v14 file type category
        /// </summary>
        /// <param name="fileType">File type to search for</param>
        /// <returns>A collection of inventory item ids for the file type</returns>
        ICollection<int> GetItemIdsForFileType(int fileType);

        /// <summary>
        /// Gets the item ids found in a source
        /// </summary>
        /// <param name="directoryId">ID of the source to get the items for</param>
        /// <returns>A collection of inventory item ids</returns>
        ICollection<int> GetItemIdsinDirectory(int directoryId);

        /// <summary>
        /// Gets the IDs of all items which are not in one of the file categories passed in.
        /// </summary>
        /// <param name="fileCategories">File categories to <b>exclude</b></param>
        /// <returns>IDs of items which do not have one of the file categories.</returns>
        ICollection<int> GetItemIdsNotInFileCategories(IEnumerable<int> fileCategories);

        /// <summary>
        /// Get a list of item ids for files that have one of the given file type keys
        /// </summary>
        /// <param name="fileTypes">File types to search for</param>
        /// <returns>A collection of inventory item ids</returns>
        ICollection<int> GetItemIdsOfItemsInFileTypes(IEnumerable<int> fileTypes);

        /// <summary>
        /// Gets the item ids for items with an inventory pid
        /// </summary>
        /// <param name="inventoryPid">Inventory pid to search for</param>
        /// <returns>A collection of item ids</returns>
        ICollection<int> GetItemIdsWithInventoryPid(int inventoryPid);

        /// <summary>
        /// Obtains a subset of details for items containing content and of indicated file categories to be used in the
        /// language identification processing.
        /// </summary>
        /// <param name="inventoryIDs">The collection of item ids to get data from</param>
        /// <returns>A collection of information about each input item</returns>
        ICollection<InventoryItemLanguageIdentificationInfo> GetItemsWithContent(IEnumerable<int> inventoryIDs);

        /// <summary>
        /// Get a list of items with the given file categories and their parent
        /// v14 file type category
        /// </summary>
        /// <param name="fileCategories">List of file categories to look for items in</param>
        /// <returns>Collection of items with their parents</returns>
        ICollection<InventoryItemWithParent> GetItemsWithFileCategories(IEnumerable<int> fileCategories);

        /// <summary>
        /// Gets the items with the inventory pid
        /// v14 parent and part of an email v14
        /// </summary>
        /// <param name="inventoryPid">Inventory pid to search for</param>
        /// <returns>A collection of inventory items</returns>
        ICollection<InventoryItem> GetItemsWithInventoryPid(int inventoryPid);

        /// <summary>
        /// Gets the item with the long composite name
        /// </summary>
        /// <param name="sourceId">ID of source that contains the document</param>
        /// <param name="compositeName">Long composite name</param>
        /// <returns>The item or null if it cannot be found</returns>
        InventoryItem GetItemWithCompositeNameInSource(int sourceId, string compositeName);

        /// <summary>
        /// Gets InventoryItemLogReportData instances for the given inventory item IDs.
        /// </summary>
        /// <param name="itemIDs">The inventory item IDs whose data is to be retrieved.</param>
        /// <returns>A collection of InventoryItemLogReportData objects.</returns>
        ICollection<InventoryLogReportData> GetLogReportDataForIDs(IEnumerable<int> itemIDs);

        /// <summary>
        /// Obtains max date in the date filter query
        /// </summary>
        /// <returns>Max date of the date filter</returns>
        DateTime? GetMaxDateFilterUpperBound();

        /// <summary>
        /// Obtains minimum date from the date filter query
        /// </summary>
        /// <returns>Min date of the date filter</returns>
        DateTime? GetMinDateFilterLowerBound();

        /// <summary>
        /// Gets the near duplicate info for the given inventory item IDs.
        /// </summary>
        /// <param name="inventoryIds">Inventory item IDs to get the info for.</param>
        /// <returns>A collection of near duplicate info.</returns>
        ICollection<InventoryItemNearDupInfo> GetNearDupInfo(IEnumerable<int> inventoryIds);

        /// <summary>
        /// Gets the next delete Id in the sequence of Ids.
        /// </summary>
        /// <returns>The ID.</returns>
        int GetNextDeleteId();

        /// <summary>
        /// Obtains the sum of file sizes of all items in inventory that are not a container type.
        /// </summary>
        /// <param name="containerFileTypes">List of the file types that are containers.</param>
        /// <returns>The sum of all specified items.</returns>
        long GeTotalSizeOfInventoryItemsExcludingContainers(IEnumerable<int> containerFileTypes);

        /// <summary>
        /// Returns a list of inventory
        /// </summary>
        /// <returns>Collection of items containing what is currently a filterable document</returns>
        /// <param name="pageNumber">Page number to get items for</param>
        /// <param name="numberOfItemsPerPage">Number of items per page.</param>
        ICollection<InventoryItem> GetPagedFilterableInventoryItemsByCustomFileHash(int pageNumber, int numberOfItemsPerPage);

        /// <summary>
        /// Returns a collection of all inventory items that are searchable and fit into the date filter range
        /// </summary>
        /// <param name="startDate">The date filter's lowerbound</param>
        /// <param name="endDate">The date filter's upperbound</param>
        /// <param name="pageNumber">Page number to get items for</param>
        /// <param name="numberOfItemsPerPage">Number of items per page.</param>
        ICollection<InventoryItem> GetPagedFilterableInventoryItemsByDateFilter(int pageNumber, int numberOfItemsPerPage, DateTime startDate, DateTime endDate);

        /// <summary>
        /// Returns collection of all inventory items with specified domain that are not attached to file categories (ie analyzable).
        /// </summary>
        /// <param name="pageNumber">Page number to get items for</param>
        /// <param name="numberOfItemsPerPage">Number of items per page.</param>
        /// <param name="domain">Email domain to select by</param>
        ICollection<InventoryItem> GetPagedFilterableInventoryItemsByEmailDomain(int pageNumber, int numberOfItemsPerPage, string domain);

        /// <summary>
        /// Returns a collection of all filterable inventory items that have the selected file category.
        /// </summary>
        /// <param name="pageNumber">Page number to get items for</param>
        /// <param name="numberOfItemsPerPage">Number of items per page.</param>
        /// <param name="fileType">File type to filter by.</param>
        ICollection<InventoryItem> GetPagedFilterableInventoryItemsByFileType(int pageNumber, int numberOfItemsPerPage, int fileType);

        /// <summary>
        /// Returns a list of inventory of all searchable items in inventory that are duplicates
        /// </summary>
        /// <param name="pageNumber">Page number to get items for</param>
        /// <param name="numberOfItemsPerPage">Number of items per page.</param>
        ICollection<InventoryItem> GetPagedFilterableInventoryItemsByIsDuplicate(int pageNumber, int numberOfItemsPerPage);

        /// <summary>
        /// Returns a collection of all filterable inventory items that are part of the NIST whitelist.
        /// </summary>
        /// <param name="pageNumber">Page number to get items for</param>
        /// <param name="numberOfItemsPerPage">Number of items per page.</param>
        ICollection<InventoryItem> GetPagedFilterableInventoryItemsByIsNist(int pageNumber, int numberOfItemsPerPage);

        /// <summary>
        /// Returns collection of all inventory items that are search engine filterable and with spoken language id specified by the parameter.
        /// </summary>
        /// <param name="pageNumber">Page number to get items for</param>
        /// <param name="numberOfItemsPerPage">Number of items per page.</param>
        /// <param name="languageId">ID of the spoken language to filter by</param>
        ICollection<InventoryItem> GetPagedFilterableInventoryItemsByLanguageId(int pageNumber, int numberOfItemsPerPage, int languageId);

        /// <summary>
        /// Given a target 100 document family page size,
        /// returns a collection of items for the target page number, making sure to include
        /// the entirety of all families that start on that page. based on the given sort order (by source)
        /// </summary>
        /// <returns>Collection of items</returns>
        /// <param name="pageNumber">Page number to get items for</param>
        /// <param name="numberOfItemsPerPage">Number of items per page.</param>
        /// <param name="inventoryIds">Inventory item ids to look for</param>
        ICollection<InventoryItem> GetPagedInventoryItems(int pageNumber, int numberOfItemsPerPage, IEnumerable<int> inventoryIds);

        /// <summary>
        /// Returns a page of inventory items for a saved search.
        /// </summary>
        /// <param name="pageNumber">Page number to get items for</param>
        /// <param name="numberOfItemsPerPage">Number of items per page.</param>
        /// <param name="savedSearchId">ID of the saved search.</param>
        /// <returns>Collection of items</returns>
        ICollection<InventoryItem> GetPagedInventoryItemsForSearch(int pageNumber, int numberOfItemsPerPage, int savedSearchId);

        /// <summary>
        /// Returns a collection of inventory item IDs and a method used to get those IDs in a paginated fashion.
        /// </summary>
        /// <param name="exportId">ID of the export.</param>
        /// <param name="pending">Whether to get the pending or committed items.</param>
        /// <returns></returns>
        (int, Func<int, int, ICollection<InventoryItem>>) GetPagedItemsByExport(int exportId, bool pending);

        /// <summary>
        /// Gets a method for retrieving paginated data for ocr items as well as the total count of ocr items
        /// if content type limits are used.
        /// </summary>
        /// <param name="filteredOcrTypes">List of content viewable types for which IDs should be returned.</param>
        /// <param name="ocrStatus">OCR status (Success, Failure, Cannot OCR, No Content To OCR)</param>
        /// <param name="ocrFilterType">Filter type (Custodian, FileType, Source)</param>
        /// <param name="filterValueId">Custodian ID, File Type ID, or Source ID.</param>
        /// <param name="dtSearchContentItemValue">Value for text only OCR</param>
        /// <param name="limitOcrWithTextAndImages">Whether or not the OCR content type limits are being applied.</param>
        /// <param name="maxOcrableContentSize">Max size for content to ocr.</param>
        /// <returns>Total count of ocr items if content types are being filtered and a method to call.</returns>
        (int, Func<int, int, ICollection<InventoryItem>>) GetPagedOcrItemsQuery(ICollection<int> filteredOcrTypes,
            byte ocrStatus, OcrFilterType ocrFilterType, int filterValueId, int dtSearchContentItemValue,
            bool limitOcrWithTextAndImages, int maxOcrableContentSize);

        /// <summary>
        /// Obtains a collection of a page of inventory items to be used in the case browser in admin
        /// </summary>
        /// <param name="pageNumber">The number of the page to get the items for</param>
        /// <param name="numberOfItemsPerPage">The number of items per page</param>
        /// <param name="sourceIds">The source ids to get the items for</param>
        /// <returns>A collection of case browser summary items</returns>
        ICollection<InventoryItemCaseBrowserSummary> GetPagedSummaryItems(int pageNumber, int numberOfItemsPerPage, IEnumerable<int> sourceIds);

        /// <summary>
        /// Creates a lookup from an inventory item's ID to the viewer metadata for its parent.
        /// </summary>
        /// <param name="inventoryIds">Inventory item IDs that are being viewed.</param>
        /// <param name="containerParentLookup">Lookup of parent data, both by its ID and by the ID of the container it's contained in.</param>
        /// <param name="exportId">The ID of the export being fetched for.</param>
        /// <returns>The lookup dictionary.</returns>
        IDictionary<int, Tuple<Guid, Guid, Guid, string>> GetParentLookupForInventoryIds(IEnumerable<int> inventoryIds, 
            IDictionary<int, Tuple<int, Guid>> containerParentLookup, int exportId);

        /// <summary>
        /// Fetches a collection of root items in a particular source based on the filename.
        /// v14: parent pid is 0 or -1
        /// </summary>
        /// <param name="sourceId">Source that we want to look in</param>
        /// <param name="filename">Filename to  search for</param>
        /// <returns>A collection of inventory items</returns>
        ICollection<InventoryItem> GetRootItemBySourceAndFilename(int sourceId, string filename);

        /// <summary>
        /// Given a source, gets an item with the highest level value in it
        /// </summary>
        /// <param name="sourceId">Source that has the item</param>
        /// <returns>The inventory item</returns>
        InventoryItem GetSingleItemWithGreatestLevelInSource(int sourceId);

        /// <summary>
        /// Obtains the top-level file info for a given inventory ID.
        /// </summary>
        /// <param name="inventoryId">Inventory id so get info for.</param>
        /// <returns>Dictionary of data denoting the top-level inventory item of the parameter item.</returns>
        InventoryItemTopLevelFileInfo GetTopLevelFileInfo(int inventoryId);

        /// <summary>
        /// Returns the top level items of a given directory whose file type matches a filter
        /// </summary>
        /// <param name="directoryId">The directory to get the top level deliverables for</param>
        /// <param name="fileTypes">The file types to filter by</param>
        /// <returns>The deliverables</returns>
        ICollection<InventoryItem> GetTopLevelItemsInDirectoryOfFileTypes(int directoryId, IEnumerable<int> fileTypes);

        /// <summary>
        /// Gets the total number of inventory items with a non-null cached custom file hash
        /// </summary>
        /// <returns>A count of items</returns>
        int GetTotalCustomFileHashItems();

        /// <summary>
        /// Gets the total number of inventory items with a nonnull and at least 1 character long custom file hash
        /// bins are 4 bits wide, OR'ed together
        /// </summary>
        /// <returns>A count of items</returns>
        int GetTotalCustomFileHashFlags();

        /// <summary>
        /// Obtains data defining items with given inventory item IDs propertly grouped and sorted
        /// </summary>
        /// <param name="inventoryItemIds">Inventory item ids which we want to group and sort.</param>
        /// <param name="inventoryItemIdGroupSort">Grouping sort order.</param>
        /// <param name="batchSortDirection">If we should be pulling child items (if selected option does not already cover).</param>
        /// <returns>A collection of inventory item data for the requested items</returns>
        ICollection<InventoryItemIdGroupItemObject> GroupAndSortInventoryItemIds(IEnumerable<int> inventoryItemIds, InventoryItemIdGroupSort inventoryItemIdGroupSort, BatchSortDirection batchSortDirection);

        /// <summary>
        /// Get a list of inventory ids that correspond to the given guids
        /// </summary>
        /// <param name="guids">Document guids for which inventory items are to be found</param>
        /// <returns>A list of inventory ids that match the given list of document guids</returns>
        ICollection<int> InventoryIdsFromGuids(IEnumerable<Guid> guids);

        /// <summary>
        /// Determines if the Review Priority field is set for any document.
        /// </summary>
        /// <returns>True if Review Priority is set, false if not.</returns>
        bool IsReviewPrioritySet();

        /// <summary>
        /// Returns a collection of inventory Ids for a pending delete.
        /// </summary>
        /// <param name="deleteId">Delete Id to lookup.</param>
        /// <returns>A collection of inventory Ids for the given delete Id.</returns>
        ICollection<int> IxvaroIdsFromPendingDelete(int deleteId);

        /// <summary>
        /// Marks an item as failed
        /// </summary>
        /// <param name="inventoryId">The inventory id.</param>
        void MarkItemAsFailed(int inventoryId);

        /// <summary>
        /// Sets all the data in an inventory item to null, essentially releasing it from the feeder
        /// </summary>
        /// <param name="inventoryId">Inventory Id of the item that should be reset</param>
        /// <param name="isEdaProcessing">Whether or not this is done within Eda Processing</param>
        void ResetItemData(int inventoryId, bool isEdaProcessing);

        /// <summary>
        /// Copies uniqueId to identifierInfo for given collection of inventory item IDs.
        /// </summary>
        /// <param name="inventoryIds">Collection of document IDs.</param>
        void SaveIdentifierInfoForReprocessedDocs(IEnumerable<int> inventoryIds);

        /// <summary>
        /// Changes the family pid to all items that match inventory ids passed in.
        /// </summary>
        /// <param name="newFamilyPid">The new family pid to set to</param>
        /// <param name="inventoryIds">The ids that should be updated</param>
        void SetFamilyPid(int newFamilyPid, IEnumerable<int> inventoryIds);

        /// <summary>
        /// Marks one inventory item as filterable, so that the filterable-item queries and
        /// filter-state counts can pick it up.
        /// </summary>
        void SetItemToBeFilterable(int inventoryId);

        /// <summary>
        /// Sets the OCR status of the item with the given id.
        /// </summary>
        /// <param name="id">Inventory id of the item.</param>
        /// <param name="ocrStatus">Status to set to the item based on what happened when it was OCR'd.</param>
        void SetOcrStatus(int id, byte ocrStatus);

        /// <summary>
        /// Sets the file size in all items of this custodian
        /// </summary>
        /// <param name="custodianId">Custodian to change</param>
        /// <param name="newSize">The size to set</param>
        int SetSizeInAnyItemInCustodian(int custodianId, long newSize);

        /// <summary>
        /// Gets the sum of the file sizes for the inventory ids passed in
        /// </summary>
        /// <returns>sum of file size of items in inventoryIndexIds and their family items</returns>
        /// <param name="inventoryIds">list of inventory ids to get the sum of the file sizes of</param>
        long SizeFromInventoryIds(IEnumerable<int> inventoryIds);

        /// <summary>
        /// Returns a collection of sources ids for a pending delete.
        /// </summary>
        /// <param name="deleteId">Delete Id to lookup.</param>
        /// <returns>A collection of source Ids for the supplied delete Id.</returns>
        ICollection<int> SourceIdsFromPendingDelete(int deleteId);

        /// <summary>
        /// Distinctly gets a collection of source IDs from the entire pending delete queue
        /// </summary>
        /// <returns>A collection of source ids</returns>
        ICollection<int> SourceIdsFromPendingDeletes();

        /// <summary>
        /// Adds information to all inventory items that do not have it required to make filter decisions and makes
        /// those decisions for items in the inventory.
        /// </summary>
        /// <param name="procSessId">Process session ID of the sources we just imported.</param>
        /// <param name="fileTypesToExclude">List of file types that should be excluded from a natives filter.</param>
        void UpdateFamilyFilterables(int procSessId, IEnumerable<int> fileTypesToExclude);

        /// <summary>
        /// Gives the reprocessed item a new GUID and returns it. Callers that hold the old GUID
        /// must switch to the returned value, because lookups by the old GUID will no longer find
        /// the item.
        /// </summary>
        Guid UpdateGuidForReprocessedDocument(int inventoryId);

        /// <summary>
        /// Updates the item with the hashvalues passed in
        /// </summary>
        /// <param name="inventoryId">Inventory item to update.</param>
        /// <param name="md5hash">The updated MD5 hash.</param>
        /// <param name="sha1hash">The updated SHA1 hash.</param>
        /// <param name="hash">The updated custom file hash.</param>
        void UpdateHashValues(int inventoryId, string md5hash, string sha1hash, string hash);

        /// <summary>
        /// Updates the status of the Language identification procedure for a given item
        /// </summary>
        /// <param name="inventoryId">The inventory item to update.</param>
        /// <param name="status">Status of the audit performed on the item.</param>
        void UpdateLanguageIdStatus(int inventoryId, int status);

        /// <summary>
        /// Updates the OcrAttempted and OcrContentStatus fields of the inventory item associated with the given EntryID.
        /// </summary>
        /// <param name="inventoryItemId">The Entry Id of the inventory item.</param>
        void UpdateOcrContentStatus(int inventoryItemId);
    }
}
