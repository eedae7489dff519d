/*
 * Links an inventory id to a hash and an integer Duplicate value, all fixed at initialization.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Inventory;

[DebuggerDisplay("{InventoryId}, Duplicate: {Duplicate}")]
public sealed class InventoryItemDuplicateInfo
{
	public int Duplicate { get; init; }
	public string? Hash { get; init; }
	public int InventoryId { get; init; }
}
