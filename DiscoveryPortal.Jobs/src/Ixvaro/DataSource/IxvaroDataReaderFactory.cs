/*
 * Builds a reader for one run of a job definition. It loads the errors recorded against that
 * definition and turns each error's identifier into an export document identifier. It then creates
 * a new document tracker and passes the definition, configuration, tracker, identifiers, exporter
 * and token to a reader built through the service provider.
 */
using System;
using System.Linq;
using System.Threading;
using DiscoveryPortal.Domain.Jobs;
using Microsoft.Extensions.DependencyInjection;

namespace DiscoveryPortal.Jobs.Ixvaro.DataSource
{
    internal sealed class IxvaroDataReaderFactory : IIxvaroDataReaderFactory
    {
        private readonly IJobExecutionRepository _jobExecutionRepository;
        private readonly IServiceProvider _services;

        public IxvaroDataReaderFactory(
            IJobExecutionRepository jobExecutionRepository,
            IServiceProvider services)
        {
            _jobExecutionRepository = jobExecutionRepository;
            _services = services;
        }

        /// <summary>
        /// ToList runs the error query once, here and before the reader exists, so the reader
        /// receives a fixed list.
        /// </summary>
        public IIxvaroDataReader Create(
            JobDefinitionId jobDefinitionId,
            IxvaroDataSourceConfiguration configuration,
            DiscoveryPortal.Ixvaro.IIxvaroExporter ixvaroExporter,
            CancellationToken cancellationToken)
        {
            // this needs resolved in order to filter documents in the reader
            var reRunJobErrorIds = _jobExecutionRepository.GetErrors(jobDefinitionId)
                .Select(e => new IxvaroExportDocumentIdentifier(e.Identifier))
                .ToList();

            // ActivatorUtilities matches the given arguments to constructor parameters and
            // resolves any remaining ones from the service provider, so each call gets its own
            // tracker.
            var ixvaroDocumentTracker = ActivatorUtilities.CreateInstance<IxvaroDocumentTracker>(_services, jobDefinitionId, configuration);

            return ActivatorUtilities.CreateInstance<IxvaroDataReader>(
                _services,
                jobDefinitionId,
                configuration,
                ixvaroDocumentTracker,
                reRunJobErrorIds,
                ixvaroExporter,
                cancellationToken);
        }
    }
}
