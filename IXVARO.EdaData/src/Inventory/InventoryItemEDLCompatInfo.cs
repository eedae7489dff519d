/*
 * Mutable bag of item, inventory, family, container and custodian ids, paths, message identifiers
 * and size. The class is unsealed and every property has a public setter, so it can be subclassed
 * and filled after construction.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Inventory;

[DebuggerDisplay("{Id}, EntryId: {EntryId}")]
public class InventoryItemEDLCompatInfo
{
	public string? EntryId { get; set; }
	public int Id { get; set; }
	public string? CompositeName { get; set; }
	public int ContainerId { get; set; }
	public int FileCat { get; set; }
	public int InventoryPid { get; set; }
	public int CustodianId { get; set; }
	public int EmbedOffset { get; set; }
	public int FamilyPid { get; set; }
	public string? ExtractedNativeFilePath { get; set; }
	public string? ConversationIndex { get; set; }
	public string? IntMsgId { get; set; }
	public string? Path { get; set; }
	public long Size { get; set; }
}
