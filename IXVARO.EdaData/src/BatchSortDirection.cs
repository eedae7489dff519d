namespace IXVARO.EdaData;

/// <summary>
/// Ascending is 0, the default, and DESC is 1.
/// </summary>
public enum BatchSortDirection
{
    Ascending,
    DESC,
}
