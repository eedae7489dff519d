/*
 * One report row keyed by custodian id and the DateYM string, carrying e-document, email and total
 * item counts.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Inventory;

[DebuggerDisplay("{Name, nq}, Custodian:{CustodianID}")]
public sealed class InventoryItemDocumentTimelineReportData
{
	public int CustodianID { get; init; }
	public string? DateYM { get; init; }
	public int EDocumentCount { get; init; }
	public int EmailCount { get; init; }
	public string? Name { get; init; }
	public int TotalItems { get; init; }
}
