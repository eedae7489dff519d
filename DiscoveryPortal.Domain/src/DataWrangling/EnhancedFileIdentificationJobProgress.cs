/*
 * Progress message carrying the enhanced file identification progress definition, sent through the
 * messaging layer as an IMessage.
 */
using DiscoveryPortal.Domain.DataWrangling.Definitions;
using DiscoveryPortal.Domain.Messages;

namespace DiscoveryPortal.Domain.DataWrangling
{
    public sealed record EnhancedFileIdentificationJobProgress(EnhancedFileIdentificationProgressDefinition
                                                                   ProgressDefinition) : IMessage;
}
