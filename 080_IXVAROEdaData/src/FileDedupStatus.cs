namespace IXVARO.EdaData;

/// <summary>
/// Values of InventoryItems.DedupStatus. 1 marks the item kept as the parent of its duplicates
/// (the value the interop's parent-dupe query binds, and PrimaryDuplicate of the integration
/// contract's DeduplicationStatus).
/// </summary>
public enum FileDedupStatus : byte
{
    NearDuplicateSelected = 1,
}
