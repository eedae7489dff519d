namespace IXVARO.EdaData;

/// <summary>
/// New is 0, the state of a freshly made value.
/// </summary>
public enum SavedSearchState
{
    New,
    Cached,
    Canceled,
    Completed,
    Deleted,
    Error,
    Executed,
    Executing,
    OutOfDate,
    Pending,
    Ready,
    Visible,
}
