/*
 * Repeats the inventory id, hash and Duplicate fields of InventoryItemDuplicateInfo and adds
 * custodian, directory, mail store, source, family and originator ids and a composite name.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Inventory;

[DebuggerDisplay("{InventoryId}, Duplicate: {Duplicate}")]
public sealed class InventoryItemExtendedDuplicateInfo
{
	public string? CompositeName { get; init; }
	public int CustodianId { get; init; }
	public int DirectoryId { get; init; }
	public int Duplicate { get; init; }
	public int FamilyPid { get; init; }
	public string? Hash { get; init; }
	public int InventoryId { get; init; }
	public int MailStoreId { get; init; }
	public int Originator { get; init; }
	public int SourceId { get; init; }
}
