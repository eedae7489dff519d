/*
 * Mutable carrier of an item's id, source id, filename, size and optional ContentItem from the
 * Contents namespace.
 */
using IXVARO.EdaData.Contents;
using System.Diagnostics;

namespace IXVARO.EdaData.Inventory;

[DebuggerDisplay("{Id}, SourceId: {SourceId}")]
public class InventoryItemLanguageIdentificationInfo
{
	public ContentItem? ContentItem { get; set; }
	public string? Filename { get; set; }
	public int Id { get; set; }
	public long Size { get; set; }
	public int SourceId { get; set; }
}
