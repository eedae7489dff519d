using System.Threading;

namespace DiscoveryPortal.Jobs.Relativity.Source;

internal interface IRelativityReaderFactory
{
    /// <summary>
    /// Takes the same configuration type as the One reader factory.
    /// </summary>
    IRelativityReader Create(RelativityOneSourceConfiguration configuration, CancellationToken cancellationToken);
}
