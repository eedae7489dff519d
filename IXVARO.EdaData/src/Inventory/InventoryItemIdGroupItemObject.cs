/*
 * Mutable, serializable link between an inventory item id and a group id and name.
 */
using System;
using System.Diagnostics;

namespace IXVARO.EdaData.Inventory;

[DebuggerDisplay("{InventoryItemId}, {GroupName, nq}")]
[Serializable]
public class InventoryItemIdGroupItemObject
{
	public int GroupId { get; set; }
	public string? GroupName { get; set; }
	public int InventoryItemId { get; set; }
}
