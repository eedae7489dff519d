/*
 * Pairs an inventory id with its family parent id; both are fixed at initialization.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Inventory;

[DebuggerDisplay("{InventoryPid}, FamilyPid: {FamilyParentId}")]
public sealed class InventoryItemWithParent
{
	public int FamilyParentId { get; init; }
	public int InventoryId { get; init; }
}
