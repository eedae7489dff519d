/*
 * Carries an item's Id and Pid, its inventory and family PIDs, file category and a has-children
 * flag, all fixed at initialization.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Inventory;

[DebuggerDisplay("{Id}, FamilyPid:{FamilyPid}")]
public sealed class InventoryItemExportFileInfo
{
	public int FamilyPid { get; init; }
	public int FileCategory { get; init; }
	public bool HasChildren { get; init; }
	public int Id { get; init; }
	public int InventoryPid { get; init; }
	public int Pid { get; init; }
}
