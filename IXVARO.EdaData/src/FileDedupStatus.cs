namespace IXVARO.EdaData;

/// <summary>
/// Values of InventoryItems.DedupStatus, as the integration contract's DeduplicationStatus words
/// them (NotDeduped 0, PrimaryDuplicate 1, ChildDuplicate 2, NotDuplicate 3). 1 marks the item kept
/// as the parent of its duplicates (the value the interop's parent-dupe query binds).
/// </summary>
public enum FileDedupStatus : byte
{
    ExportableItemPendingDedupe = 0,
    ExportableItemIsPrimaryDuplicate = 1,
    ExportableItemIsDuplicate = 2,
    ExportableItemNotADuplicate = 3,
}
