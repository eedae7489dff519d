/*
 * Report row tying an item id and filename to its full path and an optional Custodian.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Inventory;

[DebuggerDisplay("{Id}, {Filename, nq}")]
public sealed class InventoryItemFilteredReportData
{
	public Custodian? Custodian { get; init; }
	public string? Filename { get; init; }
	public string? FullPath { get; init; }
	public int Id { get; init; }
}
