namespace IXVARO.EdaData;

/// <summary>
/// Completed is 0, so an unset state reads as Completed.
/// </summary>
public enum ProcessingSessionState
{
    Completed,
    INVENTORY_QUEUED,
    InProcess,
    Processing,
    Running,
}
