namespace IXVARO.EdaData;

/// <summary>
/// Exception is 0, the default of an unset value.
/// </summary>
public enum InventoryGroupTagType
{
    Exception,
    ExceptionQuery,
    SavedSearch,
    Search,
}
