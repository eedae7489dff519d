/*
 * Builds a reader from the source configuration and a cancellation token.
 */
using System.Threading;

namespace DiscoveryPortal.Jobs.Relativity.Source;

internal interface IRelativityOneReaderFactory
{
    IRelativityOneReader Create(RelativityOneSourceConfiguration configuration, CancellationToken cancellationToken);
}
