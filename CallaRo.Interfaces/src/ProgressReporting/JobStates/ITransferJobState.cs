namespace CallaRo.Interfaces.ProgressReporting.JobStates;

/// <summary>
/// Represents a state provided by the transfer.
/// </summary>
public interface ITransferJobState
{
    /// <summary>
    /// Gets a state of the transfer.
    /// </summary>
    string Status { get; }
}
