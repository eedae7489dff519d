namespace IXVARO.EdaData;

/// <summary>
/// None is 0, and NotStarted is a separate, later member.
/// </summary>
public enum SourceState
{
    None,
    Analyzed,
    CurrentlyInQueue,
    DeletePending,
    FailedDelete,
    Inventoried,
    InventoryCompleted,
    NotStarted,
    OCRComplete,
    PendingDelete,
    Processing,
    ProcessingPending,
    Unprocessed,
}
