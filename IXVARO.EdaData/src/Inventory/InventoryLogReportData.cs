/*
 * Log report row giving an item's inventory id, filename, custodian name, composite URI and source
 * input string.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Inventory;

[DebuggerDisplay("{InventoryId} {Filename, nq}")]
public sealed class InventoryLogReportData
{
	public string? CompositeUri { get; init; }
	public string? CustodianName { get; init; }
	public string? Filename { get; init; }
	public int InventoryId { get; init; }
	public string? SourceInput { get; init; }
}
