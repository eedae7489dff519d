namespace IXVARO.EdaData;

/// <summary>
/// Unknown is 0, so an unset filter state reads as Unknown.
/// </summary>
public enum InventoryItemFilterState
{
    Unknown,
    AllDocuments,
    Exclude,
    Excluded,
    ExcludedDocuments,
    Filtered,
    IncludedDocuments,
    Indeterminate,
}
