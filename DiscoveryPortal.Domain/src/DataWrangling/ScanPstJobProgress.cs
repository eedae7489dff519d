/*
 * Message that wraps the progress definition of a PST scan job.
 */
using DiscoveryPortal.Domain.DataWrangling.Definitions;
using DiscoveryPortal.Domain.Messages;

namespace DiscoveryPortal.Domain.DataWrangling
{
    public sealed record ScanPstJobProgress(ScanPstProgressDefinition ProgressDefinition) : IMessage;
}
