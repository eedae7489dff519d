/*
 * Builds a data reader for one job from the source configuration, an exporter and a cancellation
 * token.
 */
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Ixvaro;
using System.Threading;

namespace DiscoveryPortal.Jobs.Ixvaro.DataSource;

internal interface IIxvaroDataReaderFactory
{
    IIxvaroDataReader Create(JobDefinitionId jobDefinitionId, IxvaroDataSourceConfiguration configuration, IIxvaroExporter ixvaroExporter, CancellationToken cancellationToken);
}
