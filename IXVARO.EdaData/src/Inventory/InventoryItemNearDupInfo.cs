/*
 * Holds an item's id, filename, custodian and file type id, plus nullable lower and upper
 * date-filter bounds, all fixed at initialization.
 */
using System;
using System.Diagnostics;

namespace IXVARO.EdaData.Inventory;

[DebuggerDisplay("{InventoryId}, {Filename, nq}")]
public sealed class InventoryItemNearDupInfo
{
	public int CustodianId { get; init; }
	public DateTime? DateFilterLowerBound { get; init; }
	public DateTime? DateFilterUpperBound { get; init; }
	public string? Filename { get; init; }
	public int FileTypeId { get; init; }
	public int Id { get; init; }
}
