/*
 * Declares the contract for the items that belong to an export, and nearly every member is keyed
 * by an export id. Members add items and assign ordinals and locations. They count and size items
 * by status flags and list inventory ids for logs, locations and export numbers. They also build
 * Exportable rows and handle duplicates, errors and pending deletes. GetLastOrdinal sits beside
 * AssignOrdinals, and the expected and actual expanded-count sums sit beside
 * SetExpandedCountExpected, so figures written by one member can be read back through another for
 * the same export.
 */
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Exports;
using IXVARO.EdaData.Sources;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    public interface IExportItemsRepository
    {
        void AddExportItems(IList<ExportItem> exportItemsToAdd);

        /// <summary>
        /// Assigns the given location to any items that do not already have a location set.
        /// This means that it will never change a location from one value to another. Once a location
        /// is assigned to an export item, the only way to get rid of it is to create a new export.
        /// </summary>
        void AssignLocationValueIfNull(int exportId, int locationId);
        void AssignOrdinals(int exportId);
        int DeleteAll(int exportId);
        int DeleteNew(int exportId);
        ICollection<ExportParent> GetAllExportFamilyMembers(IEnumerable<int> familyIds);
        /// <summary>
        /// Five bool flags of the same type select which items are counted, so a swapped argument
        /// compiles silently; check each position when editing a call site.
        /// </summary>
        int GetCountOfItemsInExport(int exportId, bool withErrors, bool isExported, bool withoutErrors, bool isNotExported, bool isExtracted);
        ICollection<string> GetCustodianNamesInExport(int exportId);
        long GetExpandedCountActualSum(int exportId);
        long GetExpandedCountExpectedSum(int exportId);
        /// <summary>
        /// The widest query here. It takes a family-id to FamilyExportNumber map, the Export
        /// itself, candidate ids, an order-by string with an isOrderBySession switch, attachment
        /// and sent-date sort flags, and two file-type id lists. It returns an IList rather than an
        /// ICollection.
        /// </summary>
        IList<Exportable> GetExportables(IDictionary<int, FamilyExportNumber> familyExports, Export export,
                                                  IEnumerable<int> ids, string orderByString, bool isOrderBySession,
                                                  bool includeAttachments, bool sentDateSortOrderDesc,
                                                  IEnumerable<int> forensicImageAndMailstoreFileTypes,
                                                  IEnumerable<int> archiveFileTypes);
        AttachmentData GetExportAttachmentData(int exportId, int familyPid);
        ICollection<int> GetExportedInventoryIds(int exportId, bool includeApiExportedDocs);
        ICollection<ExportItem> GetExportItemsForExport(int exportId);
        ICollection<ExportItem> GetExportItemsForExportAndInventoryItems(int exportId, IEnumerable<int> inventoryIds);
        IDictionary<int, string> GetExportNumbersForExport(int exportId, IEnumerable<int> inventoryIds);
        /// <summary>
        /// includeEntireFamily is the only switch here; the inclusion and exclusion log variants
        /// below take includeAttachments instead.
        /// </summary>
        ICollection<int> GetInventoryIdsForExport(int exportId, bool includeEntireFamily);
        ICollection<int> GetInventoryIdsForExportExclusionLog(int exportId, bool includeAttachments);
        ICollection<int> GetInventoryIdsForExportInclusionLog(int exportId, bool includeAttachments, IEnumerable<int> ignoredContainerFileTypes);
        ICollection<int> GetInventoryIdsForExportItemsWithErrors(int exportId);
        ICollection<int> GetInventoryIdsForExportLocations(int exportId, IEnumerable<int> locationIds, bool includeExportedDocs);
        ICollection<int> GetInventoryIdsForExportLocationsForFamily(int exportId, IEnumerable<int> locationIds, IEnumerable<int> familyPids,
                                                                    bool includeExportedDocs);
        ICollection<int> GetInventoryIdsForExportNumbers(int exportId, IEnumerable<string> exportNumbers);
        /// <summary>
        /// Shares its arguments with GetItemsSize; this one returns an item count as int, and the
        /// other returns a size total as long.
        /// </summary>
        int GetItemsCount(int exportId, IsExportedStatus exportedStatus, bool exportedWithErrorsOnly, bool topLevelOnly);
        long GetItemsSize(int exportId, IsExportedStatus exportedStatus, bool exportedWithErrorsOnly, bool topLevelOnly);
        int GetLastOrdinal(int exportId);
        int GetNumberOfItemsExportedBasedOnExportDate(int exportId);
        ICollection<Source> GetSourcesInExport(int exportId, bool unexportedOnly);
        void ProcessPendingDeletes(int exportId);
        /// <summary>
        /// Returns hashes as strings, the same form that ResetExportDuplicates takes as dupHashes,
        /// so the output of one can be passed to the other.
        /// </summary>
        ICollection<string> GetExportedDupHashes(int exportId);
        void ResetExportDuplicates(int exportId, ICollection<string> dupHashes, string dupData);
        int ResetExportErrors(int exportId);
        /// <summary>
        /// Takes ExportError items, the type returned by IExportErrorsRepository, together with a
        /// processing session id and an isEdaProcessing flag.
        /// </summary>
        void RetryErrorChunks(IEnumerable<ExportError> errorList, int procSessId, bool isEdaProcessing);
        /// <summary>
        /// archiveFileCategories and containerCategories are int id lists, and legacyArchiveExport
        /// is a separate switch alongside them.
        /// </summary>
        void SetExpandedCountExpected(int exportId, IEnumerable<int> archiveFileCategories, IEnumerable<int> containerCategories, bool legacyArchiveExport);
        void UpdateIsApiExported(int exportId, IEnumerable<int> inventoryIds, bool isApiExported);
    }
}
