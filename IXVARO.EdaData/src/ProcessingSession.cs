/*
 * Describes a processing session and derives its tag name.
 */
using System.Diagnostics;

namespace IXVARO.EdaData;

[DebuggerDisplay("ID: {Id}, SessionType: {SessionType}, SessionState: {SessionState}")]
public sealed class ProcessingSession
{
    public DateTime Created { get; init; }

    public string Description { get; set; }

    public int Id { get; init; }

    public DateTime LastUpdated { get; init; }

    public ProcessingSessionState SessionState { get; set; }

    private string CreatedString => Created.ToString("yyyy-MM-dd");
    /// <summary>
    /// Built from the id, the type and the creation day in yyyy-MM-dd form; with an empty
    /// SessionType, Id 7 yields ProcSess_7__ followed by the date.
    /// </summary>
    public string TagName => $"ProcSess_{Id}_{SessionType}_{CreatedString}";

    public string SessionType { get; set; } = string.Empty;
}
