/*
 * Message that wraps the progress definition of a PST folder retrieval job.
 */
using DiscoveryPortal.Domain.DataWrangling.Definitions;
using DiscoveryPortal.Domain.Messages;

namespace DiscoveryPortal.Domain.DataWrangling
{
    public sealed record RetrievePstFoldersJobProgress(RetrievePstFoldersProgressDefinition ProgressDefinition)
        : IMessage;
}
