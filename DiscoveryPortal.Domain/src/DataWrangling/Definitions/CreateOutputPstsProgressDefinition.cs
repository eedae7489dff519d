using DiscoveryPortal.Domain.Jobs;

namespace DiscoveryPortal.Domain.DataWrangling.Definitions;

/// <summary>
/// Define the job progress fields / column values unique to the CreateOutputPsts process
/// </summary>
public sealed record CreateOutputPstsProgressDefinition : WranglerBaseJobDefinition
{
    public JobStatusEnum CurrentPstStatus { get; init; }
    /// <summary>
    /// Settable, unlike the other members, so the running count can be advanced in place while
    /// TotalMessagesInAllPsts stays fixed.
    /// </summary>
    public int TotalMessagesCompleted { get; set; } = 0;
    public int TotalMessagesInAllPsts { get; init; } = 0;
}
