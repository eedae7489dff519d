/*
 * Message that wraps the progress definition of a source retrieval job.
 */
using DiscoveryPortal.Domain.DataWrangling.Definitions;
using DiscoveryPortal.Domain.Messages;

namespace DiscoveryPortal.Domain.DataWrangling
{
    public sealed record RetrieveSourcesJobProgress(RetrieveSourcesProgressDefinition ProgressDefinition) : IMessage;
}
