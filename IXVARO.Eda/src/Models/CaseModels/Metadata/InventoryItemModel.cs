/*
 * Exposes case-level access to inventory items, mostly by forwarding each call to an
 * IInventoryItemRepository. Where the repository needs case context, the model adds it: the
 * container file type list from IXVARO.Eda.Util.Dps, the case filter settings, or case properties
 * such as the OCR limits, the processing flag and the indexing switch. A few methods do real work.
 * They expand deletes to descendants, pick an attachment-family lookup by file category, read
 * items in batches of 5000 and can resolve their full paths, and store OCR text and then requeue
 * the item for indexing. The only state is the two readonly references set in the constructor.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.Logging;
using IXVARO.Eda.Data;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Eda.Processes;
using IXVARO.Eda.Processes.Export;
using IXVARO.Eda.Search;
using IXVARO.Eda.Util;
using IXVARO.EdaCommon;
using IXVARO.EdaCommon.Util;
using IXVARO.EdaData;
using IXVARO.EdaData.Contents;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaRepository.CaseRepos.Metadata;
using IXVARO.FileIdentification;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{    
    /// <summary>
    /// One instance serves all three interfaces, so test, report and general callers share the same
    /// repository and case references and see the same behaviour.
    /// </summary>
    internal sealed class InventoryItemModel : IInventoryItemTestsModel, IInventoryItemReportsModel, IInventoryItemModel
    {
        /// <summary>
        /// The owning case, used to reach sibling models (custodians, directory entries, content
        /// items, indexer queue, filters) and case settings such as Properties and HomeDir.
        /// </summary>
        private readonly IEdaCase EdaCase;
        /// <summary>
        /// Repository that almost every public method forwards to unchanged; the methods here only
        /// add case context, input guards or result projection around those calls.
        /// </summary>
        private readonly IInventoryItemRepository InventoryItemRepo;

        /// <summary>
        /// The first argument is stored as the inventory item repository, whatever its parameter
        /// name, and neither argument is checked for null here.
        /// </summary>
        internal InventoryItemModel(IInventoryItemRepository contentItemRepo, IEdaCase edaCase)
        {
            this.InventoryItemRepo = contentItemRepo;
            this.EdaCase = edaCase;
        }

        /// <summary>
        /// Bulk form of UpdateLanguageIdStatus: the whole dictionary goes to the repository in one
        /// call instead of one call per entry.
        /// </summary>
        public void AddLanguageIdStatuses(IDictionary<int, int> idsWithStatuses)
        {
            InventoryItemRepo.AddLanguageIdStatuses(idsWithStatuses);
        }

        public bool CustodianContainsIndexedDocuments(int custodianId)
        {
            return InventoryItemRepo.CustodianContainsIndexedDocuments(custodianId);
        }

        public void DeleteInventoryItem(int inventoryItemId)
        {
            InventoryItemRepo.DeleteInventoryItem(inventoryItemId);
        }

        public ICollection<int> ExpandFamilies(IEnumerable<int> inventoryIds)
        {
            return InventoryItemRepo.ExpandFamilies(inventoryIds);
        }

        public long FamilySizeFromInventoryIds(IEnumerable<int> inventoryIds)
        {
            return InventoryItemRepo.FamilySizeFromInventoryIds(inventoryIds);
        }

        public ICollection<int> FilterOutDuplicatesFromList(IEnumerable<int> ids)
        {
            return InventoryItemRepo.FilterOutDuplicatesFromList(ids);
        }

        /// <summary>
        /// Null or empty input throws ArgumentException before any repository call, so nothing is
        /// looked up or flagged.
        /// </summary>
        public int FlagDocumentsAndDescendantsForDelete(IEnumerable<int> inventoryIds)
        {
            if (inventoryIds.IsNullOrEmpty())
            {
                throw new ArgumentException("inventoryIds is null or empty.");
            }

            // The repository returns only the descendants of the given ids; the given ids
            // themselves are added on the next line.
            var descendants = InventoryItemRepo.GetDescendantDocIds(inventoryIds);
            // Concat keeps the roots in the set that gets flagged, and ToList fixes the sequence
            // so Count and the later flagging see the same ids. Concat does not remove repeats, so
            // the logged count is the list length. For example, 2 roots with 3 descendants log 5.
            descendants = descendants.Concat(inventoryIds).ToList();
            Log.Info($"Number of documents being flagged for delete: {descendants.Count}");
            // The returned number comes from the repository's FlagDocumentsForDelete, not from the
            // length of the list built above.
            return FlagDocumentsForDelete(descendants);
        }

        public int FlagDocumentsForDelete(IEnumerable<int> ids)
        {
            return InventoryItemRepo.FlagDocumentsForDelete(ids);
        }

        /// <summary>
        /// Returns the delete id actually used, so a caller can pass it back for later batches. The
        /// same id also works with GetCountOfDocumentsMarkedForDelete,
        /// GetCachedFilesForPendingDelete and the other pending-delete queries.
        /// </summary>
        public int FlagIxvaroDocumentsForDelete(IEnumerable<int> ids, int deleteId)
        {
            if (ids.IsNullOrEmpty())
            {
                throw new ArgumentException("ids is null or empty.");
            }

            // Count() walks the sequence once just for this log line. N0 groups digits by the
            // current culture, so 12345 may show as "12,345".
            Log.Info($"Flagging {ids.Count():N0} IXVARO documents for deletion");

            // Only exactly zero asks the repository for a fresh id. Any other value, negative
            // included, is used as given, so a second call passing the id returned by the first
            // flags under that same id.
            if (deleteId == 0)
            {
                deleteId = InventoryItemRepo.GetNextDeleteId();
            }

            InventoryItemRepo.FlagIxvaroDocumentsForDelete(ids, deleteId);

            return deleteId;
        }

        public ICollection<int> GetAllFileTypesInInventory()
        {
            return InventoryItemRepo.GetAllFileTypesInInventory();
        }

        public ICollection<int> GetAllInventoryItemIDs()
        {
            return InventoryItemRepo.GetAllInventoryItemIDs();
        }

        public ICollection<InventoryItem> GetAllParentItems(InventoryItem item)
        {
            return InventoryItemRepo.GetAllParentItems(item);
        }

        public ICollection<InventoryItemSizeAndCounts> GetAllSizesAndCounts()
        {
            return InventoryItemRepo.GetAllSizesAndCounts();
        }

        public ICollection<InventoryItemTopLevelFileInfo> GetAllTopLevelFileInfo()
        {
            return InventoryItemRepo.GetAllTopLevelFileInfo();
        }

        /// <summary>
        /// Copies each repository row into an ArchiveExportable, casting its integer FileCategory
        /// to the FileCategory enum. ToList materialises the projection so the query runs once,
        /// here.
        /// </summary>
        public ICollection<ArchiveExportable> GetArchiveExportables(IEnumerable<int> archiveCategories, IEnumerable<int> forensicImageCategories)
        {
            return InventoryItemRepo.GetArchiveExportables(archiveCategories, forensicImageCategories).Select(
                x => new ArchiveExportable
                {
                    Id = x.Id,
                    FamilyPid = x.FamilyPid,
                    Pid = x.Pid,
                    InventoryPid = x.InventoryPid,
                    FileCat = (FileCategory)x.FileCategory,
                    HasChildren = x.HasChildren
                }).ToList();
        }

        /// <summary>
        /// Picks the family lookup from the item's Originator category, and the first matching
        /// branch wins. For a mail store or UFDR originator it groups by FamilyPid. For a forensic
        /// image originator it groups by FamilyPid only when the parent is a mail store or the item
        /// is an email or a compound document container. Other forensic image items go to the edoc
        /// forensic image lookup, and any other originator returns all items that share
        /// InventoryPid.
        /// </summary>
        public ICollection<InventoryItem> GetAttachmentFamily(InventoryItem item)
        {
            var fileCategory = (FileCategory)item.Originator;
            if (fileCategory.IsMailStore() || fileCategory.IsUfdr())
            {
                return InventoryItemRepo.GetAttachmentFamilyUsingFamilyPid(item.FamilyPid);
            }
            else if (fileCategory.IsForensicImage())
            {
                // Here Originator, ParentCat and FileCat are integer fields cast to FileCategory
                // before each category test.
                if (((FileCategory)item.ParentCat).IsMailStore() || ((FileCategory)item.FileCat).IsEmail() ||
                    ((FileCategory)item.FileCat).IsCompoundDocumentContainer())
                {
                    return InventoryItemRepo.GetAttachmentFamilyUsingFamilyPid(item.FamilyPid);
                }
                else
                {
                    // This lookup receives the whole item rather than a single pid, unlike the
                    // other branches.
                    return InventoryItemRepo.GetEdocForensicImageFamilyItems(item);
                }
            }
            else
            {
                return GetItemsWithInventoryPid(item.InventoryPid);
            }
        }

        public ICollection<string> GetCachedFilesForDocument(int inventoryId)
        {
            return InventoryItemRepo.GetCachedFilesForDocument(inventoryId);
        }

        public ICollection<string> GetCachedFilesForPendingDelete(int deleteId)
        {
            return InventoryItemRepo.GetCachedFilesForPendingDelete(deleteId);
        }

        /// <summary>
        /// The result has the same type as the containerParentLookup parameter of
        /// GetParentLookupForInventoryIds, so it can be passed straight into that method.
        /// </summary>
        public IDictionary<int, Tuple<int, Guid>> GetContainerParentLookup()
        {
            return InventoryItemRepo.GetContainerParentLookup();
        }

        public ICollection<int> GetCountOfChildrenForSource(int sourceId)
        {
            return InventoryItemRepo.GetCountOfChildrenForSource(sourceId);
        }

        public int GetCountOfDocumentsMarkedForDelete(int deleteId)
        {
            return InventoryItemRepo.GetCountOfDocumentsMarkedForDelete(deleteId);
        }

        public int GetCountOfDuplicateItems()
        {
            return InventoryItemRepo.GetCountOfDuplicateItems();
        }

        public int GetCountOfDuplicateParentItems()
        {
            return InventoryItemRepo.GetCountOfDuplicateParentItems();
        }

        public ICollection<int> GetCountOfFamiliesForSource(int sourceId)
        {
            return InventoryItemRepo.GetCountOfFamiliesForSource(sourceId);
        }

        public int GetCountOfInventoryItems()
        {
            return InventoryItemRepo.GetCountOfInventoryItems();
        }

        public int GetCountOfInventoryItemsExcludingContainers(bool withContent = false)
        {
            // Container file types come from IXVARO.Eda.Util.Dps.ContainerFileTypes, so the count covers only what
            // that list leaves out.
            return InventoryItemRepo.GetCountOfInventoryItemsExcludingContainers(
                withContent,
                IXVARO.Eda.Util.Dps.ContainerFileTypes);
        }

        public int GetCountOfItemsByIndexStorage(int indexStorageId)
        {
            return InventoryItemRepo.GetCountOfItemsByIndexStorage(indexStorageId);
        }

        public int GetCountOfItemsBySourceId(int sourceId)
        {
            return InventoryItemRepo.GetCountOfItemsBySourceId(sourceId);
        }

        public int GetCountOfItemsWithFilterState(InventoryItemFilterState inventoryItemFilterState, bool includeEntireFamily)
        {
            return InventoryItemRepo.GetCountOfItemsWithFilterState(inventoryItemFilterState, includeEntireFamily);
        }

        public ICollection<int> GetCountOfLevelsForSource(int sourceId)
        {
            return InventoryItemRepo.GetCountOfLevelsForSource(sourceId);
        }

        public ICollection<int> GetCountOfMailStoresForSource(int sourceId)
        {
            return InventoryItemRepo.GetCountOfMailStoresForSource(sourceId);
        }

        public int GetCountOfParentsForSource(int sourceId)
        {
            return InventoryItemRepo.GetCountOfParentsForSource(sourceId);
        }

        public int GetCountOfSummaryItems(IEnumerable<int> sourceIds)
        {
            return InventoryItemRepo.GetCountOfSummaryItems(sourceIds);
        }

        public ICollection<InventoryItemSizeAndCounts> GetCountsAndSizesForAllFamilies()
        {
            return InventoryItemRepo.GetCountsAndSizesForAllFamilies();
        }

        public ICollection<int> GetDateFilteredSearchableItemIds(DateTime startDate, DateTime endDate)
        {
            return InventoryItemRepo.GetDateFilteredSearchableItemIds(startDate, endDate);
        }

        public IDictionary<int, int> GetDeletedDocMap(List<int> idList)
        {
            return InventoryItemRepo.GetDeletedDocMap(idList);
        }

        public ICollection<int> GetDescendantDocIds(IEnumerable<int> inventoryItemIds)
        {
            return InventoryItemRepo.GetDescendantDocIds(inventoryItemIds);
        }

        /// <summary>
        /// A custom date range is flagged only when both dates differ from DateTime.MinValue. If
        /// only startDate is set and endDate is MinValue, the flag is false, although both dates
        /// are still passed to the repository.
        /// </summary>
        public ICollection<InventoryItemDocumentTimelineReportData> GetDocumentTimelineReportData(DateTime startDate, DateTime endDate)
        {
            var withCustomDateRange = false;
            if (startDate != DateTime.MinValue && endDate != DateTime.MinValue)
            {
                withCustomDateRange = true;
            }
            // Container file types ignored by the case's current filters are passed along, so the
            // report follows the active filter settings.
            return InventoryItemRepo.GetDocumentTimelineReportData(startDate, endDate, withCustomDateRange,
                                                                        EdaCase.FiltersModel.Filters.IgnoredContainerFileTypes);
        }

        public ICollection<int> GetDuplicateIds(int inventoryItemID)
        {
            return InventoryItemRepo.GetDuplicateIds(inventoryItemID);
        }

        public InventoryItemDuplicateInfo GetDuplicateInfo(int inventoryId)
        {
            return InventoryItemRepo.GetDuplicateInfo(inventoryId);
        }

        public ICollection<InventoryItemExtendedDuplicateInfo> GetDuplicatesForHashes(IEnumerable<string> hashes)
        {
            return InventoryItemRepo.GetDuplicatesForHashes(hashes);
        }

        public ICollection<EmailThreadingInventoryData> GetEmailThreadingInfoForInventoryItems(IEnumerable<int> inventoryIds)
        {
            return InventoryItemRepo.GetEmailThreadingInfoForInventoryItems(inventoryIds);
        }

        public ICollection<InventoryItemFamilyInfo> GetFamilyInfoForFamilyPid(int familyPid)
        {
            return InventoryItemRepo.GetFamilyInfoForFamilyPid(familyPid);
        }

        public ICollection<InventoryItemFamilyInfo> GetFamilyInfoForInventoryPid(int inventoryPid)
        {
            return InventoryItemRepo.GetFamilyInfoForInventoryPid(inventoryPid);
        }

        public ICollection<string> GetFilenamesForFamily(int familyPid)
        {
            return InventoryItemRepo.GetFilenamesForFamily(familyPid);
        }

        public ICollection<int> GetFileTypesForFilterableItems()
        {
            return InventoryItemRepo.GetFileTypesForFilterableItems();
        }

        public ICollection<int> GetFileTypesForFilteredFamilies()
        {
            return InventoryItemRepo.GetFileTypesForFilteredFamilies();
        }

        /// <summary>
        /// Null or empty input returns a new empty list without touching the repository or the
        /// custodian model.
        /// </summary>
        public ICollection<InventoryItemFilteredReportData> GetFilteredDocumentReportData(IEnumerable<int> excludedItems)
        {
            if (excludedItems.IsNullOrEmpty())
            {
                return new List<InventoryItemFilteredReportData>();
            }
            // Custodian ids are gathered for the whole set first, so custodians are loaded in one
            // call rather than per item.
            var custodianIds = InventoryItemRepo.GetCustodianIds(excludedItems);
            var custodians = EdaCase.CustodianModel.GetCustodiansByIds(custodianIds);
            // Items are read with full paths. Each item's custodian is found by a linear
            // FirstOrDefault over the loaded custodians and is null when no id matches.
            // excludedItems is enumerated several times here and in GetInventoryItemsByIds, so a
            // lazily built sequence is evaluated again each time.
            return GetInventoryItemsByIds(excludedItems, true).Select(x => new InventoryItemFilteredReportData
            {
                Id = x.Id,
                Custodian = custodians.FirstOrDefault(c => c.Id == x.CustodianId),
                FullPath = x.FullPath,
                Filename = x.Filename
            }).ToList();
        }
        
        public ICollection<int> GetFilteredFamilyRootIds()
        {
            return InventoryItemRepo.GetFilteredFamilyRootIds();
        }

        public InventoryItem GetFirstItem()
        {
            return InventoryItemRepo.GetFirstItem();
        }
        
        public IEnumerable<InventoryItem> GetGapAnalysisData(int custodianId = 0, int importSessionId = 0)
        {
            return InventoryItemRepo.GetGapAnalysisData(custodianId, importSessionId);
        }

        public IEnumerable<InventoryItem> GetGapAnalysisDataNullDates(int custodianId = 0, int importSessionId = 0)
        {
            return InventoryItemRepo.GetGapAnalysisDataNullDates(custodianId, importSessionId);
        }

        public ICollection<InventoryItemIndexInfo> GetIndexInfoForIndexStorageId(int indexStorageId)
        {
            return InventoryItemRepo.GetIndexInfoForIndexStorageId(indexStorageId);
        }

        public ICollection<InventoryItemIndexInfo> GetIndexInfoForPendingDelete(int deleteId)
        {
            return InventoryItemRepo.GetIndexInfoForPendingDelete(deleteId);
        }

        public int GetInventoryAnalyzedChecksum()
        {
            return InventoryItemRepo.GetInventoryAnalyzedChecksum();
        }

        public int GetInventoryChecksum()
        {
            return InventoryItemRepo.GetInventoryChecksum();
        }

        public ICollection<int> GetInventoryIdsExcludingFileTypes(IEnumerable<int> fileTypesToExclude)
        {
            return InventoryItemRepo.GetInventoryIdsExcludingFileTypes(fileTypesToExclude);
        }

        public IEnumerable<int> GetInventoryIDsForCustodian(int custodianId)
        {
            return InventoryItemRepo.GetInventoryIDsForCustodian(custodianId);
        }

        public ICollection<int> GetInventoryIDsForImportSession(int importSessionId)
        {
            return InventoryItemRepo.GetInventoryIDsForImportSession(importSessionId);
        }

        public ICollection<int> GetInventoryIdsForIndexIds(int indexStorageId, IEnumerable<int> indexIds)
        {
            return InventoryItemRepo.GetInventoryIdsForIndexIds(indexStorageId, indexIds);
        }

        public ICollection<int> GetInventoryIdsWithFilterState(InventoryItemFilterState inventoryItemFilterState, bool includeEntireFamily)
        {
            return InventoryItemRepo.GetInventoryIdsWithFilterState(inventoryItemFilterState, includeEntireFamily);
        }

        public InventoryItem GetInventoryItem(int inventoryId)
        {
            return InventoryItemRepo.GetInventoryItem(inventoryId);
        }

        /// <summary>
        /// Forwards to the repository method named GetInventoryItemParentIds.
        /// </summary>
        public ICollection<int> GetInventoryItemFamilyParentIds(IEnumerable<int> inventoryItemIds)
        {
            return InventoryItemRepo.GetInventoryItemParentIds(inventoryItemIds);
        }

        public IEnumerable<int> GetInventoryItemIdsWithCustodianName(string custodianName)
        {
            return InventoryItemRepo.GetInventoryItemIdsWithCustodianName(custodianName);
        }

        public IEnumerable<int> GetInventoryItemIdsWithCustodianNameStartsWith(string custodianNameStartsWith)
        {
            return InventoryItemRepo.GetInventoryItemIdsWithCustodianNameStartsWith(custodianNameStartsWith);
        }

        /// <summary>
        /// Being an iterator, this method runs nothing until the caller starts enumerating, not
        /// even the null or empty check or the directory load. Null or empty input yields no items.
        /// </summary>
        public IEnumerable<InventoryItem> GetInventoryItemsByIds(IEnumerable<int> inventoryIds, bool withFullPath = false)
        {
            if (inventoryIds.IsNullOrEmpty())
            {
                yield break;
            }

            // Directories are loaded once for the full id set before batching, so every batch
            // matches against the same list.
            ICollection<DirectoryEntry> directories = null;
            if (withFullPath)
            {
                directories = EdaCase.DirectoryEntryModel.GetDirectoryEntriesForInventoryItems(inventoryIds);
            }

            // Counts the ids consumed so far, and Skip uses it to find the start of the next
            // batch.
            int currentIndex = 0;
            IList<int> partialCollectionOfInventoryIds = inventoryIds.Take(5000).ToList();

            // Ends when a batch comes back empty. With 12000 ids the batches are 5000, 5000 and
            // 2000, after which Skip(12000) gives nothing and the loop stops.
            while (partialCollectionOfInventoryIds.Count > 0)
            {
                currentIndex = currentIndex + partialCollectionOfInventoryIds.Count;

                // One repository call per batch of at most 5000 ids, which keeps each query
                // bounded however many ids are requested.
                ICollection<InventoryItem> inventoryItems = InventoryItemRepo.GetInventoryItemsByIds(partialCollectionOfInventoryIds);

                foreach (InventoryItem inventoryItem in inventoryItems)
                {
                    if (withFullPath)
                    {
                        // Linear search of the preloaded directories. An item whose DirectoryId
                        // has no match is still yielded, with SetFullPath not called.
                        var directory = directories.FirstOrDefault(x => x.Id == inventoryItem.DirectoryId);
                        if (directory != null)
                        {
                            inventoryItem.SetFullPath(directory.Path);
                        }
                    }
                    yield return inventoryItem;
                }

                // inventoryIds is enumerated again from the start for each batch, so the source
                // must give the same order every time or batches would skip or repeat ids.
                partialCollectionOfInventoryIds = inventoryIds.Skip(currentIndex).Take(5000).ToList();
            }
        }

        /// <summary>
        /// Null from the repository is returned unchanged, and GetFullPath is called only on a
        /// found item. This single-item path uses GetFullPath with the case rather than the batch
        /// directory lookup used above.
        /// </summary>
        public InventoryItem GetInventoryItemWithFullPath(int inventoryId)
        {
            var inventoryItem = GetInventoryItem(inventoryId);
            if (inventoryItem != null)
            {
                inventoryItem.GetFullPath(EdaCase);
            }
            return inventoryItem;
        }

        public ICollection<int> GetInventoryParentIdsWithFileTypes(IEnumerable<int> fileTypes)
        {
            return InventoryItemRepo.GetInventoryParentIdsWithFileTypes(fileTypes);
        }

        public InventoryItem GetItemByCompositeOrFilename(string compositeOrFilename)
        {
            return InventoryItemRepo.GetItemByCompositeOrFilename(compositeOrFilename);
        }

        public InventoryItem GetItemByFilename(string filename)
        {
            return InventoryItemRepo.GetItemByFilename(filename);
        }

        public ICollection<InventoryItemFile> GetItemFileInfoForIds(IEnumerable<int> inventoryIds)
        {
            return InventoryItemRepo.GetItemFileInfoForIds(inventoryIds);
        }

        public ICollection<int> GetItemIdsForFileType(int fileType)
        {
            return InventoryItemRepo.GetItemIdsForFileType(fileType);
        }

        public ICollection<int> GetItemIdsinDirectory(int directoryId)
        {
            return InventoryItemRepo.GetItemIdsinDirectory(directoryId);
        }

        public ICollection<int> GetItemIdsNotInFileCategories(IEnumerable<int> fileCategories)
        {
            return InventoryItemRepo.GetItemIdsNotInFileCategories(fileCategories);
        }

        public ICollection<int> GetItemIdsOfItemsInFileTypes(IEnumerable<int> fileTypes)
        {
            return InventoryItemRepo.GetItemIdsOfItemsInFileTypes(fileTypes);
        }

        public ICollection<int> GetItemIdsWithInventoryPid(int inventoryPid)
        {
            return InventoryItemRepo.GetItemIdsWithInventoryPid(inventoryPid);
        }

        /// <summary>
        /// Projects the index info of filtered families into IndexItem, copying the four id fields
        /// under their differently cased names, and materialises the list.
        /// </summary>
        public ICollection<IndexItem> GetItemsIncludedSearch()
        {
            return InventoryItemRepo.GetIndexInfoForFilteredFamilies().Select(i => new IndexItem
            {
                InventoryID = i.InventoryId,
                IndexID = i.IndexId,
                IndexStorageID = i.IndexStorageId,
                FamilyPID = i.FamilyPid
            }).ToList();
        }

        public ICollection<InventoryItemLanguageIdentificationInfo> GetItemsWithContent(IEnumerable<int> inventoryIDs)
        {
            return InventoryItemRepo.GetItemsWithContent(inventoryIDs);
        }

        public ICollection<InventoryItemEDLCompatInfo> GetEDLCompatibilityItems(IEnumerable<int> inventoryIDs, IEnumerable<int> fileCats)
        {
            return InventoryItemRepo.GetEDLCompatibilityItems(inventoryIDs, fileCats);
        }

        public int GetIDFromEntryIDAndEmbedOffset(string entryId, int embedOffset)
        {
            return InventoryItemRepo.GetIDFromEntryIDAndEmbedOffset(entryId, embedOffset);
        }

        public ICollection<InventoryItemWithParent> GetItemsWithFileCategories(IEnumerable<int> fileCategories)
        {
            return InventoryItemRepo.GetItemsWithFileCategories(fileCategories);
        }

        public ICollection<InventoryItem> GetItemsWithInventoryPid(int inventoryPid)
        {
            return InventoryItemRepo.GetItemsWithInventoryPid(inventoryPid);
        }

        public InventoryItem GetItemWithCompositeNameInSource(int sourceId, string compositeName)
        {
            return InventoryItemRepo.GetItemWithCompositeNameInSource(sourceId, compositeName);
        }

        /// <inheritdoc />
        public IInventoryItemLanguageIdStatusBatchModel GetLanguageIdStatusBatchAdder()
        {
            // Each call builds a new batch model around this instance, so separate callers get
            // separate batch objects.
            return new InventoryItemLanguageIdStatusBatchModel(this);
        }

        public ICollection<InventoryLogReportData> GetLogReportDataForIDs(IEnumerable<int> itemIDs)
        {
            return InventoryItemRepo.GetLogReportDataForIDs(itemIDs);
        }

        public DateTime? GetMaxDateFilterUpperBound()
        {
            return InventoryItemRepo.GetMaxDateFilterUpperBound();
        }

        public DateTime? GetMinDateFilterLowerBound()
        {
            return InventoryItemRepo.GetMinDateFilterLowerBound();
        }

        public ICollection<InventoryItemNearDupInfo> GetNearDupInfo(IEnumerable<int> inventoryIds)
        {
            return InventoryItemRepo.GetNearDupInfo(inventoryIds);
        }

        public int GetNextDeleteId()
        {
            return InventoryItemRepo.GetNextDeleteId();
        }

        public long GeTotalSizeOfInventoryItemsExcludingContainers()
        {
            // Uses the same container file type list as
            // GetCountOfInventoryItemsExcludingContainers, so the size total and the item count
            // cover the same items.
            return InventoryItemRepo.GeTotalSizeOfInventoryItemsExcludingContainers(IXVARO.Eda.Util.Dps.ContainerFileTypes);
        }

        public ICollection<InventoryItem> GetPagedFilterableInventoryItemsByCustomFileHash(int pageNumber, int numberOfItemsPerPage)
        {
            return InventoryItemRepo.GetPagedFilterableInventoryItemsByCustomFileHash(pageNumber, numberOfItemsPerPage);
        }

        public ICollection<InventoryItem> GetPagedFilterableInventoryItemsByDateFilter(int pageNumber, int numberOfItemsPerPage, DateTime startDate, DateTime endDate)
        {
            return InventoryItemRepo.GetPagedFilterableInventoryItemsByDateFilter(pageNumber, numberOfItemsPerPage, startDate, endDate);
        }

        public ICollection<InventoryItem> GetPagedFilterableInventoryItemsByEmailDomain(int pageNumber, int numberOfItemsPerPage, string domain)
        {
            return InventoryItemRepo.GetPagedFilterableInventoryItemsByEmailDomain(pageNumber, numberOfItemsPerPage, domain);
        }

        public ICollection<InventoryItem> GetPagedFilterableInventoryItemsByFileType(int pageNumber, int numberOfItemsPerPage, int fileType)
        {
            return InventoryItemRepo.GetPagedFilterableInventoryItemsByFileType(pageNumber, numberOfItemsPerPage, fileType);
        }

        public ICollection<InventoryItem> GetPagedFilterableInventoryItemsByIsDuplicate(int pageNumber, int numberOfItemsPerPage)
        {
            return InventoryItemRepo.GetPagedFilterableInventoryItemsByIsDuplicate(pageNumber, numberOfItemsPerPage);
        }

        public ICollection<InventoryItem> GetPagedFilterableInventoryItemsByIsNist(int pageNumber, int numberOfItemsPerPage)
        {
            return InventoryItemRepo.GetPagedFilterableInventoryItemsByIsNist(pageNumber, numberOfItemsPerPage);
        }
        
        public ICollection<InventoryItem> GetPagedFilterableInventoryItemsByLanguageId(int pageNumber, int numberOfItemsPerPage, int languageId)
        {
            return InventoryItemRepo.GetPagedFilterableInventoryItemsByLanguageId(pageNumber, numberOfItemsPerPage, languageId);
        }

        public ICollection<InventoryItem> GetPagedInventoryItems(int pageNumber, int numberOfItemsPerPage, IEnumerable<int> inventoryIds)
        {
            return InventoryItemRepo.GetPagedInventoryItems(pageNumber, numberOfItemsPerPage, inventoryIds);
        }

        /// <summary>
        /// The repository returns a total count and a query delegate together. Wrapping them in
        /// LazySqlQuery lets pages be fetched later while the total stays known up front.
        /// </summary>
        public LazySqlQuery<InventoryItem> GetPagedInventoryItemsByExportId(int exportId, bool pending)
        {
            var (totalCount, query) = InventoryItemRepo.GetPagedItemsByExport(exportId, pending);
            return new LazySqlQuery<InventoryItem>(query, totalCount);
        }

        public ICollection<InventoryItem> GetPagedInventoryItemsForSearch(int pageNumber, int numberOfItemsPerPage, int savedSearchId)
        {
            return InventoryItemRepo.GetPagedInventoryItemsForSearch(pageNumber, numberOfItemsPerPage, savedSearchId);
        }

        /// <summary>
        /// Null or empty OCR types return a LazySqlQuery whose delegate ignores both arguments and
        /// returns an empty list, with total 0, so the repository is never queried.
        /// </summary>
        public LazySqlQuery<InventoryItem> GetPagedOcrItems(ICollection<int> filteredOcrTypes, byte ocrStatus, OcrFilterType ocrFilterType, int filterValueId)
        {
            if (filteredOcrTypes.IsNullOrEmpty())
            {
                return new LazySqlQuery<InventoryItem>((_, __) => new List<InventoryItem>(), 0);
            }

            // Besides the caller's filters, the query gets a fixed 0 argument and two case OCR
            // settings, so the paging follows the case's OCR limits.
            var (totalCount, query) = InventoryItemRepo.GetPagedOcrItemsQuery(filteredOcrTypes, ocrStatus,
                ocrFilterType, filterValueId, 0, EdaCase.Properties.OcrLimitOcrWithTextAndImages, EdaCase.Properties.OcrMaxAllowableTextSize);

            return new LazySqlQuery<InventoryItem>(query, totalCount);
        }

        public ICollection<InventoryItemCaseBrowserSummary> GetPagedSummaryItems(int pageNumber, int numberOfItemsPerPage, IEnumerable<int> sourceIds)
        {
            return InventoryItemRepo.GetPagedSummaryItems(pageNumber, numberOfItemsPerPage, sourceIds);
        }

        /// <summary>
        /// exportId defaults to 0 and is forwarded unchanged, together with the container lookup
        /// the caller supplies.
        /// </summary>
        public IDictionary<int, Tuple<Guid, Guid, Guid, string>> GetParentLookupForInventoryIds(IEnumerable<int> inventoryIds, IDictionary<int, Tuple<int, Guid>> containerParentLookup, int exportId = 0)
        {
            return InventoryItemRepo.GetParentLookupForInventoryIds(inventoryIds, containerParentLookup, exportId);
        }

        public ICollection<InventoryItem> GetRootItemBySourceAndFilename(int sourceId, string filename)
        {
            return InventoryItemRepo.GetRootItemBySourceAndFilename(sourceId, filename);
        }

        public InventoryItem GetSingleItemWithGreatestLevelInSource(int sourceId)
        {
            return InventoryItemRepo.GetSingleItemWithGreatestLevelInSource(sourceId);
        }

        public InventoryItemTopLevelFileInfo GetTopLevelFileInfo(int inventoryId)
        {
            return InventoryItemRepo.GetTopLevelFileInfo(inventoryId);
        }

        public ICollection<InventoryItem> GetTopLevelItemsInDirectoryOfFileTypes(int directoryId, IEnumerable<int> fileTypes)
        {
            return InventoryItemRepo.GetTopLevelItemsInDirectoryOfFileTypes(directoryId, fileTypes);
        }

        public int GetTotalCustomFileHashFlags()
        {
            return InventoryItemRepo.GetTotalCustomFileHashFlags();
        }

        public int GetTotalCustomFileHashItems()
        {
            return InventoryItemRepo.GetTotalCustomFileHashFlags();
        }

        public IEnumerable<InventoryItemIdGroupItemObject> GroupAndSortInventoryItemIds(IEnumerable<int> inventoryItemIds, InventoryItemIdGroupSort inventoryItemIdGroupSort, BatchSortDirection batchSortDirection)
        {
            return InventoryItemRepo.GroupAndSortInventoryItemIds(inventoryItemIds, inventoryItemIdGroupSort, batchSortDirection);
        }

        public ICollection<int> InventoryIdsFromGuids(IEnumerable<Guid> guids)
        {
            return InventoryItemRepo.InventoryIdsFromGuids(guids);
        }

        /// <inheritdoc />
        public bool IsItemContainedInLotusNotesMailstore(int itemId)
        {
            // The Lotus Notes file type is fixed here, so callers pass only the item id.
            return InventoryItemRepo.IsItemContainedInLotusNotesMailstore(
                itemId,
                WellKnownFileType.LotusNotesDbStorageFacility);
        }

        public bool IsReviewPrioritySet()
        {
            return InventoryItemRepo.IsReviewPrioritySet();
        }

        public ICollection<int> IxvaroIdsFromPendingDelete(int deleteId)
        {
            return InventoryItemRepo.IxvaroIdsFromPendingDelete(deleteId);
        }

        public void MarkItemAsFailed(int inventoryId)
        {
            InventoryItemRepo.MarkItemAsFailed(inventoryId);
        }
        
        public void ResetItemData(int inventoryId)
        {
            // The case's IsEdaProcessing flag is forwarded, so a reset can act differently while
            // the case is processing.
            InventoryItemRepo.ResetItemData(inventoryId, EdaCase.Properties.IsEdaProcessing);
        }

        public void SaveIdentifierInfoForReprocessedDocs(IEnumerable<int> inventoryIds)
        {
            InventoryItemRepo.SaveIdentifierInfoForReprocessedDocs(inventoryIds);
        }

        public void SetFamilyPid(int newFamilyPid, IEnumerable<int> inventoryIds)
        {
            InventoryItemRepo.SetFamilyPid(newFamilyPid, inventoryIds);
        }

        public void SetItemToBeFilterable(int inventoryId)
        {
            InventoryItemRepo.SetItemToBeFilterable(inventoryId);
        }

        public void SetOcrStatus(int id, byte ocrStatus)
        {
            InventoryItemRepo.SetOcrStatus(id, ocrStatus);
        }

        public int SetSizeInAnyItemInCustodian(int custodianId, long newSize)
        {
            return InventoryItemRepo.SetSizeInAnyItemInCustodian(custodianId, newSize);
        }

        public long SizeFromInventoryIds(IEnumerable<int> inventoryIds)
        {
            return InventoryItemRepo.SizeFromInventoryIds(inventoryIds);
        }

        public ICollection<int> SourceIdsFromPendingDelete(int deleteId)
        {
            return InventoryItemRepo.SourceIdsFromPendingDelete(deleteId);
        }

        public void UpdateFamilyFilterables(int procSessId)
        {
            // Uses the shared container file type list, so family filterable state is computed
            // with the same exclusions as the container-excluding counts and sizes.
            InventoryItemRepo.UpdateFamilyFilterables(procSessId, IXVARO.Eda.Util.Dps.ContainerFileTypes);
        }

        public Guid UpdateGuidForReprocessedDocument(int inventoryId)
        {
            return InventoryItemRepo.UpdateGuidForReprocessedDocument(inventoryId);
        }

        public void UpdateHashValues(int inventoryId, string md5hash, string sha1hash, string hash)
        {
            InventoryItemRepo.UpdateHashValues(inventoryId, md5hash, sha1hash, hash);
        }

        public void UpdateLanguageIdStatus(int inventoryId, int status)
        {
            InventoryItemRepo.UpdateLanguageIdStatus(inventoryId, status);
        }

        /// <summary>
        /// Stores OCR text for an item, either inline or as a file in the case content store, then
        /// marks the item and requeues it for indexing and analytics. The size comes from the file
        /// on disk, so a missing contentFile throws at FileInfo.Length before anything else
        /// happens.
        /// </summary>
        public void UpdateOcrContent(int inventoryId, string contentFile, int procSessId)
        {
            long size = new FileInfo(contentFile).Length;
            InventoryItem item = GetInventoryItem(inventoryId);
            bool createItem = false;

            // When the item has no content item yet, a new one is built in memory and createItem
            // records that it must be added rather than updated.
            var contentItem = EdaCase.ContentItemModel.GetContentItem(inventoryId);
            if (contentItem is null)
            {
                contentItem = new ContentItem
                {
                    InventoryId = item.Id,
                };
                createItem = true;
            }

            // The OCR file must be larger than the stored content size, or the method throws
            // before any file or record is written. For example, existing content of 2,000 bytes
            // and an OCR file of 1,500 bytes throws here.
            if (size <= contentItem.ContentSize)
            {
                throw new Exception("Insufficient OCR content was recognized for document");
            }

            // The limit is MaxContentBufferMb in mebibytes (1048576 bytes each). With a setting of
            // 10 the limit is 10,485,760 bytes: a file one byte larger goes to the content store,
            // and a file of exactly that size is read inline.
            if (size > EdaCase.Properties.MaxContentBufferMb * 1048576)
            {             
                // The target path is built from the lowercased content store directory plus a
                // storage path derived from the item's Uuid, with a .txt extension.
                string archivePath = Path.Combine(EdaCaseInfo.GetCaseDirectory(EdaCase.HomeDir, CaseDirectories.ContentStore).ToLower(), IXVARO.EdaCommon.Util.UuidGen.StoragePathFromUuid(item.Uuid) + ".txt");
                Directory.CreateDirectory(Path.GetDirectoryName(archivePath));
                // File.Copy without overwrite throws if the target exists, so any earlier file for
                // this item is deleted first.
                if (File.Exists(archivePath))
                {
                    File.Delete(archivePath);
                }
                File.Copy(contentFile, archivePath);

                contentItem.FileStorage = true;
                // Content stores the path relative to the case home. The lowercased path has the
                // lowercased HomeDir plus separator removed, and the lowercasing keeps the match
                // independent of case.
                contentItem.Content = archivePath.ToLower().Replace(EdaCase.HomeDir.ToLower().AddBackslash(), string.Empty);
            }
            else
            {
                // Small content is read into Content using the case's default encoding and
                // FileStorage is cleared, so a later read takes the text from the record rather
                // than from a file.
                contentItem.Content = File.ReadAllText(contentFile, Globals.EncodingDefault);
                contentItem.FileStorage = false;
            }

            // The item's OcrStatus and ContentPresent change only in memory. The repository is
            // told of the OCR update through UpdateOcrContentStatus, which takes only the id, and
            // the changed item object goes to the indexer queue below.
            item.OcrStatus = 1;
            contentItem.Source = ContentItem.ContentItemSources.OCR;
            contentItem.ContentSize = size;
            item.ContentPresent = true;

            // Add versus update follows the createItem flag set when the content item was looked
            // up.
            if (createItem)
            {
                EdaCase.ContentItemModel.AddContentItem(contentItem);
            }
            else
            {
                EdaCase.ContentItemModel.UpdateContentItem(contentItem);
            }

            InventoryItemRepo.UpdateOcrContentStatus(item.Id);

            // Indexing work is queued only when the case has indexing enabled. Content and status
            // changes above are saved in either case.
            if (EdaCase.Properties.IndexingEnabled)
            {
                var indexerQueueModel = EdaCase.IndexerQueueModel;

                // When IndexStorageId is anything other than -1, a delete is queued before the new
                // indexing request. That order makes the old entry go before the item is queued
                // again.
                if (item.IndexStorageId != -1)
                {
                    indexerQueueModel.QueueItemForDelete(item, procSessId);
                }

                indexerQueueModel.QueueItemsForIndexer(item, procSessId);
            }

            // Analytics status is reset after every successful OCR update, whether or not indexing
            // is enabled.
            EdaCase.ContentItemModel.ResetAnalyticsStatus(item.Id);
        }
    }
}
