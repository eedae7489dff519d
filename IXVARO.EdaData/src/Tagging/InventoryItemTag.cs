using System.Diagnostics;

namespace IXVARO.EdaData.Tagging;

/// <summary>
///     Represents if an item is tagged or not
/// </summary>
[DebuggerDisplay("TagID: {TagID}, InventoryID: {InventoryItemID}, IsTagged: {IsTagged}")]
public sealed record InventoryItemTag(int TagID, int InventoryItemID, bool IsTagged);
