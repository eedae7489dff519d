/*
 * Holds the stored status of one activity and builds the name of its lock file; the static and
 * instance forms give the same name for the same activity.
 */
using System.Diagnostics;

namespace IXVARO.EdaData;

[DebuggerDisplay("{ActivityId}")]
public sealed class Activity
{
    public Activities ActivityId { get; init; }
    public string     Label      { get; init; }

    public DateTime  LastUpdated    { get; init; }
    public string    PropertiesEx   { get; init; }
    public DateTime  QueueLastValidated { get; init; }
    public bool      Running         { get; set; }
    public string    StatusDesc      { get; init; }

    /// <summary>
    /// The name is the enum member's text plus a fixed suffix, so each activity gets its own lock
    /// file name.
    /// </summary>
    public static string LockFilename(Activities activity) =>
        $"{activity}Activity.lck";

    public string LockFileName() => LockFilename(ActivityId);
}
