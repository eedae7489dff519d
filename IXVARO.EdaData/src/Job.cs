using System.Diagnostics;

namespace IXVARO.EdaData;

/// <summary>
/// A queued unit of work of one activity type within a processing session; AgentUid and Locked can
/// be changed while the job is claimed.
/// </summary>
[DebuggerDisplay("ID: {ID}, Type: {Type}, AgentUid: {AgentUid}")]
public sealed class Job
{
    public string AgentUid { get; set; }

    /// <summary>
    ///     Number of times that the job has been attempted
    /// </summary>
    public int Attempts { get; set; }

    /// <summary>
    ///     Configuration Object
    /// </summary>
    public string Config { get; init; }

    public string ErrorMessage { get; init; }

    /// <summary>
    ///     The unique table identifier
    /// </summary>
    public int ID { get; init; }

    public bool Locked { get; set; }

    public int Parameter { get; init; }

    /// <summary>
    ///     Id of the ProcSess that this job belongs to.
    /// </summary>
    public int ProcSessId { get; init; }

    public DateTime Timestamp { get; init; }

    public Activities Type { get; init; }
}
