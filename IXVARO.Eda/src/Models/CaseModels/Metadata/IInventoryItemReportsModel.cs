using System.Collections.Generic;
using IXVARO.EdaData.Inventory;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    /// <summary>
    /// Report queries added on top of the inventory model.
    /// </summary>
    public interface IInventoryItemReportsModel : IInventoryItemModel
    {
        /// <summary>
        /// Gets the count of all of the InventoryItems in the database, excluding containers.
        /// </summary>
        int GetCountOfInventoryItemsExcludingContainers(bool withContent = false);

        /// <summary>
        /// The total size of all of the inventory items in the database, excluding containers
        /// </summary>
        long GeTotalSizeOfInventoryItemsExcludingContainers();

        /// <summary>
        /// Gets the count and size of all the filterable inventory items grouped by custodian
        /// </summary>
        ICollection<InventoryItemSizeAndCounts> GetCountsAndSizesForAllFamilies();

        /// <summary>
        /// Gets a collection of inventory items with their creation/"file" dates set on or in between the provided start and end dates, inclusive.
        /// </summary>
        /// <returns>returns a collection of inventory items with creation dates in the range provided</returns>
        ICollection<InventoryItemDocumentTimelineReportData> GetDocumentTimelineReportData(System.DateTime startDate, System.DateTime endDate);

        /// <summary>
        /// Gets the inventory ids of items that are to be indexed, excluding containers, and any item with fileType matching the provided filter list of fileTypes to exclude
        /// </summary>
        /// <param name="fileTypesToExclude">provided list of fileTypes</param>
        ICollection<int> GetInventoryIdsExcludingFileTypes(IEnumerable<int> fileTypesToExclude);

        /// <summary>
        /// Gets a collection of filtered inventory items, along with their respective data for the report, where the item is not contained in the provided list of exclutedItems
        /// </summary>
        ICollection<InventoryItemFilteredReportData> GetFilteredDocumentReportData(IEnumerable<int> excludedItems);

        /// <summary>
        /// Gets an enumerable list of inventory items with dates (creation or modification) for the Gap Analysis report, or by provided custodianId or importId.
        /// </summary>
        /// <param name="custodianId">The id of the desired custodian, given for a custodian report</param>
        /// <param name="importSessionId">The id of the desired import session, given for an import report</param>
        /// <returns>Enumberable list of inventory items with custodian filter applied if valid id given, or import session filter if given</returns>
        IEnumerable<InventoryItem> GetGapAnalysisData(int custodianId = 0, int importSessionId = 0);

        /// <summary>
        /// Gets an enumerable list of inventory items with null creation and modification dates for the Gap Analysis report, or by provided custodianId or importId.
        /// </summary>
        /// <param name="custodianId">The id of the desired custodian, given for a custodian report</param>
        /// <param name="importSessionId">The id of the desired import session, given for an import report</param>
        /// <returns>Enumberable list of inventory items with custodian filter applied if valid id given, or import session filter if given</returns>
        IEnumerable<InventoryItem> GetGapAnalysisDataNullDates(int custodianId = 0, int importSessionId = 0);

        /// <summary>
        /// Gets the Inventory Log report information for the provided item IDs
        /// </summary>
        /// <param name="itemIDs">The inventory item IDs for the desired report.</param>
        /// <returns>List of data for the Inventory Log report.</returns>
        ICollection<InventoryLogReportData> GetLogReportDataForIDs(IEnumerable<int> itemIDs);
    }
}
