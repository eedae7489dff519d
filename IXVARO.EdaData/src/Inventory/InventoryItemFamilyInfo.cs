/*
 * Carries an item's filename, file category, Pid, FamilyPid, Lvl and a has-children flag, all set
 * at initialization.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Inventory;

[DebuggerDisplay("{InventoryId}, {Filename, nq}")]
public sealed class InventoryItemFamilyInfo
{
	public int FamilyPid { get; init; }
	public int FileCat { get; init; }
	public string? Filename { get; init; }
	public bool HasChildren { get; init; }
	public int InventoryId { get; init; }
	public int Lvl { get; init; }
	public int Pid { get; init; }
}
