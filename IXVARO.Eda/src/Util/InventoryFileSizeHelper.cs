using System;
using System.Collections.Generic;
using System.Linq;

using IXVARO.EdaData.Inventory;
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Util {
	/// <summary>
	/// Caches sizes and family ids for every inventory item of the case once, at construction, so
	/// later lookups only see that snapshot.
	/// </summary>
	public sealed class InventoryFileSizeHelper {
		private Dictionary<Int32, FamilyInfo> _fileSizeAndFamilyPidCache;
		private Dictionary<Int32, Int32> _InventoryFamilyCache;

		private sealed class FamilyInfo {
			public Int64 Size { get; set; }
			public Int32 FamilyCount { get; set; }
			public Int64 FamilySize { get; set; }
		}

		private readonly ICollection<Int32> ItemsNeverConsideredCache;
		public InventoryFileSizeHelper(IEdaCase edaCase) {
			ICollection<InventoryItemSizeAndCounts> sizeAndCounts = edaCase.InventoryItemModel.GetAllSizesAndCounts();
			// ToDictionary throws on a duplicate InventoryId, so the model must return each item
			// once.
			_fileSizeAndFamilyPidCache = sizeAndCounts.ToDictionary(
				k => k.InventoryId, 
				v => new FamilyInfo {
					Size = v.Size,
					FamilyCount = v.FamilyCount,
					FamilySize = v.FamilySize
				});
			ItemsNeverConsideredCache = edaCase.InventoryItemModel.GetItemIdsOfItemsInFileTypes(Dps.ContainerFileTypes);
			_InventoryFamilyCache = sizeAndCounts.ToDictionary(
				k => k.InventoryId,
				v => v.FamilyPid
			); 
		}

		public IEnumerable<int> GetFamilyIDs(IEnumerable<int> inventoryItemIDs) {
			List<int> inventoryFamilies = new List<int>();

			// Items in container file types are dropped first; any other id that is not in the
			// cache throws KeyNotFoundException.
			foreach (var item in inventoryItemIDs.Except(ItemsNeverConsideredCache)) {
				inventoryFamilies.Add(_InventoryFamilyCache[item]);
			}

			// Several items from one family yield one family id, so that family's totals are added
			// only once.
			return inventoryFamilies.Distinct();
		}

		public long GetSize(IEnumerable<int> inventoryItemIDs) {
			// Unlike the family methods, this does not skip container items, and an unknown id
			// throws.
			return inventoryItemIDs.Sum(x => _fileSizeAndFamilyPidCache[x].Size);
		}

		/// <summary>
		/// The argument is passed on as an item id and goes through GetFamilyIDs like any other
		/// item.
		/// </summary>
		public int GetFamilyCount(int FamilyPid) {
			return GetFamilyCount(new[] { FamilyPid });
		}

		public int GetFamilyCount(IEnumerable<int> inventoryItemIDs) {
			int count = 0;
			if (inventoryItemIDs != null && inventoryItemIDs.Count() > 0) {
				IEnumerable<Int32> families = GetFamilyIDs(inventoryItemIDs);
				if (families.Count() > 0)
					count = families.Select(x => _fileSizeAndFamilyPidCache[x]).Sum(x => x.FamilyCount);
			}
			return count;
		}

		public long GetFamilySize(int inventoryItemID) {
			return GetFamilySize(new[] { inventoryItemID });
		}

		/// <summary>
		/// This method returns the Family size.  If a child file is included but its family isn't the file size for the family will be counted.
		/// For Example.  File A is a ZIP with 2 Children File B and File C, File B is a ZIP with 3 children File D, File E and File F
		/// GetSize(new[] {FileA, FileB, FileC}) returns the sum of the Sizes of Files A, B and C.  
		/// GetFamilySize(new[] {FileA, FileB, FileC}) returns the sum of the Sizes of Files A-F
		/// </summary>
		/// <returns>returns the Family size sum for the items supplied.</returns>
		public long GetFamilySize(IEnumerable<int> inventoryItemIDs) {
			long size = 0;
			if (inventoryItemIDs != null && inventoryItemIDs.Count() > 0) {
				IEnumerable<Int32> families = GetFamilyIDs(inventoryItemIDs);
				if (families.Count() > 0)
					size = families.Select(x => _fileSizeAndFamilyPidCache[x]).Sum(x => x.FamilySize);
			}
			return size;
		}
	}
}
