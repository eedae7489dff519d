/*
 * Maps an inventory item and its family PID to an index id and an index storage id.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Inventory;

[DebuggerDisplay("{InventoryId}, IndexId: {IndexId}, IndexStorageId: {IndexStorageId}")]
public sealed class InventoryItemIndexInfo
{
	public int FamilyPid { get; init; }
	public int IndexId { get; init; }
	public int IndexStorageId { get; init; }
	public int InventoryId { get; init; }
}
