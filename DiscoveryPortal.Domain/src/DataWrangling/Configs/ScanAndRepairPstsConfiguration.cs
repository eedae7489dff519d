/*
 * Options for a PST scan-and-repair request: whether to back up, which files, and how many
 * threads.
 */
namespace DiscoveryPortal.Domain.DataWrangling.Configs;

public sealed record ScanAndRepairPstsConfiguration
{
    public bool CreateBackups { get; init; }

    public IEnumerable<string> PstFilePaths { get; init; }

    public uint RequestedThreads { get; init; }
}
