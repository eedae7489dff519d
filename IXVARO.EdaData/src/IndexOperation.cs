namespace IXVARO.EdaData;

/// <summary>
/// Add is 0, and values follow declaration order.
/// </summary>
public enum IndexOperation
{
    Add,
    AddDeleteCycle,
    AddItem,
    Append,
    Clear,
    Compact,
    Delete,
    DeleteIndex,
    DeleteItem,
    FullOcrTextExtract,
    IncrementalOcrTextExtract,
    Index,
    OptimizeIndex,
    Rebuild,
    Removal,
    Remove,
    Supplement,
    TextExtract,
}
