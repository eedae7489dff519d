using DiscoveryPortal.Domain.DataWrangling.DataObjects;

namespace DiscoveryPortal.Domain.DataWrangling.Progress;

/// <summary>
/// Contains the current progress of the running pst scan, including
/// time elapsed, files completed, files repaired and the progress details.
/// </summary>
public sealed record ScanPstProgress(TimeSpan ElapsedTime,
    int FilesCompleted,
    int FilesRepaired,
    IEnumerable<ScanProgressDetail> ProgressDetails);
