/*
 * Associates an inventory PID and a filename with a directory id; the values are set only at
 * initialization.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Inventory;

[DebuggerDisplay("{InventoryPid}, Directory: {DirectoryId}")]
public sealed class InventoryItemTopLevelFileInfo
{
	public int DirectoryId { get; init; }
	public string? Filename { get; init; }
	public int InventoryPid { get; init; }
}
