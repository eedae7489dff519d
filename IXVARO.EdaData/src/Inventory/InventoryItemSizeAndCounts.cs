/*
 * Holds an item's own size and its family's total size and item count, along with custodian and
 * family ids.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Inventory;

[DebuggerDisplay("{ID} Family:{FamilyPID}")]
public sealed class InventoryItemSizeAndCounts
{
	public int CustodianID { get; init; }
	public int FamilyCount { get; init; }
	public int FamilyPid { get; init; }
	public long FamilySize { get; init; }
	public int InventoryId { get; init; }
	public long Size { get; init; }
}
