namespace CallaRo.Interfaces.ProgressReporting;

/// <summary>
/// Represents a state of transfer step.
/// </summary>
public enum TransferStepState
{
    /// <summary>
    /// Represents a state where no progress has been made yet.
    /// </summary>
    InQueue = 1,

    /// <summary>
    /// Represents a state when a job running progress.
    /// </summary>
    InProgress = 2,

    /// <summary>
    /// Represents a completed state for the job.
    /// </summary>
    Completed = 3,

    /// <summary>
    /// Represents a state when a job completed but showed a warnings.
    /// </summary>
    CompletedWithWarnings = 4,

    /// <summary>
    /// Represents a state when a job completed and contains failures.
    /// </summary>
    Failed = 5,

    /// <summary>
    /// Represents a state when user canceled the job.
    /// </summary>
    Canceled = 6,

    /// <summary>
    /// Represents a state when a transfer step reported as unhandled fatal error.
    /// </summary>
    Fatal = 7,
}
