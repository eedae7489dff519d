/*
 * Extends both the inventory item model and its reports model with extra reads and a few writes
 * over inventory items. Most of the added members look items up by source id, filename, composite
 * name, family pid, file type or custodian name. A caller holding this one interface gets the
 * members of all three.
 */
using System.Collections.Generic;

using IXVARO.EdaData.Inventory;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    public interface IInventoryItemTestsModel : IInventoryItemReportsModel, IInventoryItemModel
    {
        ICollection<int> GetAllFileTypesInInventory();

        /// <summary>
        /// These per-source "count" members return a collection of ints rather than one int, unlike
        /// GetCountOfItemsBySourceId and GetCountOfParentsForSource, so callers must read the
        /// result as a set of values.
        /// </summary>
        ICollection<int> GetCountOfChildrenForSource(int sourceId);

        int GetCountOfItemsBySourceId(int sourceId);

        ICollection<int> GetCountOfLevelsForSource(int sourceId);

        ICollection<int> GetCountOfMailStoresForSource(int sourceId);

        int GetCountOfParentsForSource(int sourceId);

        ICollection<int> GetCountOfFamiliesForSource(int sourceId);

        InventoryItem GetFirstItem();

        int GetInventoryChecksum();
        
        ICollection<int> GetAllInventoryItemIDs();

        IEnumerable<int> GetInventoryItemIdsWithCustodianName(string custodianName);

        IEnumerable<int> GetInventoryItemIdsWithCustodianNameStartsWith(string custodianNameStartsWith);

        InventoryItem GetItemWithCompositeNameInSource(int sourceId, string compositeName);

        /// <summary>
        /// The result is a collection, so callers must handle zero or several items for one source
        /// and filename pair.
        /// </summary>
        ICollection<InventoryItem> GetRootItemBySourceAndFilename(int sourceId, string filename);

        InventoryItem GetSingleItemWithGreatestLevelInSource(int sourceId);

        InventoryItem GetItemByFilename(string filename);

        ICollection<int> GetItemIdsForFileType(int fileType);

        ICollection<string> GetFilenamesForFamily(int familyPid);

        void SetItemToBeFilterable(int inventoryId);

        /// <summary>
        /// One new family pid is passed for the whole sequence of inventory ids, so every listed
        /// item is given that same value.
        /// </summary>
        void SetFamilyPid(int newFamilyPid, IEnumerable<int> inventoryIds);

        InventoryItem GetItemByCompositeOrFilename(string compositeOrFilename);

        int GetTotalCustomFileHashFlags();

        int SetSizeInAnyItemInCustodian(int custodianId, long newSize);

        void DeleteInventoryItem(int inventoryItemId);
    }
}
