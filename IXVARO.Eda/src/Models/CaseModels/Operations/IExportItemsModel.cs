using System;
using System.Linq;
using System.Collections.Generic;

using IXVARO.EdaData;
using IXVARO.EdaData.Exports;
using IXVARO.EdaData.Sources;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    /// <summary>
    /// Membership of items in exports: which items are exported, their ordering, counts, sizes,
    /// errors and log id lists.
    /// </summary>
    public interface IExportItemsModel
    {
        void AddExportItems(IList<ExportItem> exportItemsToAdd);

        /// <summary>
        /// Sets the location only on items that have none, so existing locations stay unchanged.
        /// </summary>
        void AssignLocationValueIfNull(int exportId, int locationId);

        /// <summary>
        /// Numbers the items of one export in order. GetLastOrdinal returns the highest number
        /// assigned.
        /// </summary>
        void AssignOrdinals(int exportId);

        int DeleteAll(int exportId);

        /// <summary>
        /// Deletes only the items that are new, unlike DeleteAll. Both return an int.
        /// </summary>
        int DeleteNew(int exportId);

        void RetryExportErrors(int exportId, IEnumerable<ExportError> exportErrors);

        void UpdateIsApiExported(int exportId, IEnumerable<int> inventoryIds, bool isApiExported = true);

        /// <summary>
        /// Count and size take the same filters. Size is a long because summed byte sizes can
        /// exceed the int range.
        /// </summary>
        int GetItemsCount(int exportId, IsExportedStatus exportedStatus, bool exportedWithErrorsOnly, bool topLevelOnly);

        long GetItemsSize(int exportId, IsExportedStatus exportedStatus, bool exportedWithErrorsOnly, bool topLevelOnly);

        int GetLastOrdinal(int exportId);

        int ResetExportErrors(int exportId);

        /// <summary>
        /// Items whose duplicate hash is in dupHashes have their duplicate state reset within this
        /// export.
        /// </summary>
        void ResetExportDuplicates(ICollection<string> dupHashes, int exportId);

        /// <summary>
        /// Each flag adds a condition to the count. With all flags false, every item in the export
        /// is counted.
        /// </summary>
        int GetCountOfItemsInExport(int exportId, bool withErrors = false, bool isExported = false, bool withoutErrors = false, bool isNotExported = false, bool isExtracted = false);

        int GetNumberOfItemsExportedBasedOnExportDate(int exportId);

        /// <summary>
        /// Sets the expected counts from the archive and container file categories.
        /// GetExpandedCountExpectedSum totals them.
        /// </summary>
        void SetExpandedCountExpected(int exportId, IEnumerable<int> archiveFileCategories, IEnumerable<int> containerCategories);

        long GetExpandedCountExpectedSum(int exportId);

        /// <summary>
        /// Builds the ordered export list for the given ids using the family numbering, the
        /// order-by keys and the sent-date order.
        /// </summary>
        IList<Exportable> GetExportables(IDictionary<int, FamilyExportNumber> familyExports,
            Export export,
            IEnumerable<int> ids,
            IEnumerable<ExportConfig.ExportSetOrderBy> orderBys,
            ExportConfig.EmailItemOrderBy sentDateSortOrder,
            IEnumerable<int> forensicImageAndMailstoreFileTypes,
            IEnumerable<int> archiveFileTypes);

        long GetExpandedCountActualSum(int exportId);

        AttachmentData GetExportAttachmentData(int exportId, int familyPid);

        ICollection<int> GetExportedInventoryIds(int exportId, bool includeApiExportedDocs = true);

        /// <summary>
        /// Data is retrieved from most recent export
        /// Optimization For MS SQL there are no items or a few items that are attachments which is contradictory behavior, so reserved for MS SQL only
        /// </summary>
        /// <param name="exportId">Last created export id (Note: Cannot be Locked)</param>
        /// <param name="includeEntireFamily">Retrieve all inventory IDs in an family that is 'scoped'</param>
        /// <returns>List of inventory Ids</returns>
        ICollection<int> GetInventoryIdsForExport(int exportId, bool includeEntireFamily);

        /// <returns>InventoryIds as part of an export</returns>
        ICollection<int> GetInventoryIdsForExportItemsWithErrors(int exportId);

        /// <summary>
        /// Adds Inventory Ids to export as reference points for redaction,
        /// Logical consequence: Attachments will always be appended
        /// </summary>
        /// <param name="exportId">An Export Id</param>
        /// <returns>List of inventory item IDs</returns>
        ICollection<int> GetInventoryIdsForExportInclusionLog(int exportId, bool includeAttachments, IEnumerable<int> ignoredContainerFileTypes);

        /// <summary>
        /// Adds Inventory Ids to export as reference points for redaction,
        /// Logical consequence: Attachments are not included with the stats
        /// </summary>
        /// <param name="exportId">An Export Id</param>
        /// <returns>List of inventory item IDs</returns>
        ICollection<int> GetInventoryIdsForExportExclusionLog(int exportId, bool includeAttachments);

        ICollection<int> GetInventoryIdsForExportLocations(int exportId, IEnumerable<int> locationIds, bool includeExportedDocs);
        ICollection<int> GetInventoryIdsForExportLocationsForFamily(int exportId, IEnumerable<int> locationIds, IEnumerable<int> familyPids, bool includeExportedDocs);

        IDictionary<int, string> GetExportNumbersForExport(int exportId, IEnumerable<int> inventoryIds);

        ICollection<int> GetInventoryIdsForExportNumbers(int exportId, IEnumerable<string> exportNumbers);

        /// <summary>
        /// Maps each family id to a Guid.
        /// </summary>
        IDictionary<int, System.Guid> GetExportParentGuids(IEnumerable<int> familyIds);

        /// <summary>
        /// Applies deletes that are pending against this export's items.
        /// </summary>
        void ProcessPendingDeletes(int exportId);

        /// <summary>
        /// By default only sources with unexported items are returned.
        /// </summary>
        ICollection<Source> GetSourcesInExport(int exportId, bool unexportedOnly = true);

        ICollection<ExportItem> GetExportItemsForExport(int exportId);

        ICollection<ExportItem> GetExportItemsForExportAndInventoryItems(int exportId, IEnumerable<int> inventoryIds);
        ICollection<string> GetCustodianNamesInExport(int exportId);
        ICollection<string> GetExportedDupHashes(int exportId);
    }
}
