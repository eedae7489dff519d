namespace IXVARO.EdaData;

/// <summary>
/// NotStarted is 0, the state of a new value.
/// </summary>
public enum InventoryState
{
    NotStarted,
    Aborted,
    Completed,
    InProgress,
    Inventoried,
    Queued,
}
