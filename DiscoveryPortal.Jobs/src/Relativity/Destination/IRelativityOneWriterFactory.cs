/*
 * Builds a writer for one job from the whole JobDefinition, the destination configuration and a
 * token.
 */
using DiscoveryPortal.Domain.Jobs;
using System.Threading;

namespace DiscoveryPortal.Jobs.Relativity.Destination;

internal interface IRelativityOneWriterFactory
{
    IRelativityOneWriter Create(JobDefinition jobDefinitionId, RelativityOneDestinationConfiguration configuration, CancellationToken cancellationToken);
}
