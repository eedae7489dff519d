namespace IXVARO.EdaData;

/// <summary>
/// New is 0, and members are numbered by position, so keep their order.
/// </summary>
public enum ExportState
{
    New,
    Cancelling,
    Complete,
    CompletedWithErrors,
    Error,
    ExportedAssigningControlNumbers,
    Exporting,
    Failed,
    FinalizationComplete,
    Generating,
    InProgress,
    LoadFilesComplete,
    LoadFilesInProgress,
    Pending,
    Processing,
    Stopped,
    Stopping,
}
