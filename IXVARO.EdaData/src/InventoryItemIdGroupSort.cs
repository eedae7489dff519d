namespace IXVARO.EdaData;

/// <summary>
/// DocumentCreatedDate is 0, the default, and the other members are numbered by position.
/// </summary>
public enum InventoryItemIdGroupSort
{
    DocumentCreatedDate,
    DocumentID,
    Name,
    Priority,
    Random,
    SortByCustodian,
    SortByDateSent,
    SortById,
    SortByRandom,
    SortByReviewPriority,
    Tag,
}
