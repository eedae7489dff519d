/*
 * Builds a writer for one job from the target configuration and a cancellation token.
 */
using DiscoveryPortal.Domain.Jobs;
using System.Threading;

namespace DiscoveryPortal.Jobs.Ixvaro.DataDestination;

internal interface IIxvaroWriterFactory
{
    IIxvaroWriter Create(JobDefinitionId jobDefinitionId, IxvaroTargetConfiguration configuration, CancellationToken cancellationToken);
}
