/*
 * Minimal pairing of an inventory id with its filename and Duplicate value.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Inventory;

[DebuggerDisplay("{InventoryId}, {Filename, nq}")]
public sealed class InventoryItemFile
{
	public int Duplicate { get; init; }
	public string? Filename { get; init; }
	public int InventoryId { get; init; }
}
