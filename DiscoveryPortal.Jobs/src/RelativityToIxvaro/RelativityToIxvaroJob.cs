using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using DiscoveryPortal.Jobs.Ixvaro.DataDestination;
using DiscoveryPortal.Jobs.Relativity.Source;
using VELMELIA.Communicator;
using VELMELIA.Logging;

namespace DiscoveryPortal.Jobs.RelativityToIxvaro
{
    /// <summary>
    /// Job reads the documents of a Relativity search and imports them into a IXVARO case, reporting
    /// progress and failures over the message bus.
    /// </summary>
    internal sealed class RelativityToIxvaroJob : IJob
    {
        private readonly RelativityToIxvaroConfiguration configuration;
        private readonly JobDefinition jobDefinition;
        private readonly IJobExecutionRepository jobExecutionRepository;
        private readonly IIxvaroWriterFactory ixvaroWriterFactory;
        private readonly IMessageBus messageBus;
        private readonly IRelativityReaderFactory relativityReaderFactory;
        private ProgressTracker? progressTracker;

        public RelativityToIxvaroJob(
            JobDefinition jobDefinition,
            RelativityToIxvaroConfiguration configuration,
            IJobExecutionRepository jobExecutionRepository,
            IMessageBus messageBus,
            IRelativityReaderFactory relativityReaderFactory,
            IIxvaroWriterFactory ixvaroWriterFactory)
        {
            JobDefinitionId = jobDefinition.Id;
            this.jobDefinition = jobDefinition;
            this.configuration = configuration;
            this.messageBus = messageBus;
            this.relativityReaderFactory = relativityReaderFactory;
            this.ixvaroWriterFactory = ixvaroWriterFactory;
            this.jobExecutionRepository = jobExecutionRepository;
        }

        public JobDefinitionId JobDefinitionId { get; }

        public bool CanStart() => ReadyToRun();

        /// <summary>
        /// Execute job: read documents from Relativity in batches, transform them and write them to the
        /// IXVARO case. A failure is logged as a document error and reported as a failed job.
        /// </summary>
        public async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // The tracker is created per run and must exist before the source and target are
            // registered, since both registrations report into it.
            progressTracker = new ProgressTracker(JobDefinitionId, messageBus, configuration.DocumentCount);

            // Create the Relativity data source and begin data retrieval
            var dataSource = CreateRelativitySource(cancellationToken);
            // Source and target are created and registered outside the try block, so an exception
            // from either factory skips the error logging and the failed-job message below and
            // reaches the caller directly.
            progressTracker.Register(dataSource);

            // Create the Ixvaro data target where data is imported.
            var dataTarget = CreateIxvaroTarget(cancellationToken);
            progressTracker.Register(dataTarget);

            try
            {
                var transformer = new RelativityToIxvaroTransformer(cancellationToken);
                // One thread keeps the transformer calls sequential; the same options object also
                // governs the writer stage.
                var transformationOptions = new WorkflowOptions() { Threads = 1 };
                // Each batch read from the source holds up to RelativityDocumentBatchSize
                // documents, e.g. 2500 documents at 1000 per batch arrive as batches of 1000, 1000
                // and 500.
                await Workflow.WithBatchDataSource(dataSource, configuration.RelativityDocumentBatchSize, cancellationToken)
                    .ProcessWith(transformer, transformationOptions)
                    .WriteTo(dataTarget, transformationOptions)
                    .Execute();

                Log.Info($"RelativityToIxvaroJob has completed.");
            }
            catch (Exception ex)
            {
                // The failure is recorded against the IXVARO case name, not an individual document,
                // because the exception may come from any stage of the workflow.
                var error = new JobDocumentError()
                {
                    Identifier = configuration.IxvaroCaseName,
                    Message = ex.Message
                };

                jobExecutionRepository.LogDocumentError(JobDefinitionId, new List<JobDocumentError>() { error });
                // The exception is reported on the bus and not rethrown, so callers such as
                // LicensedJob see a normal completion even when the import failed.
                MessageBusExceptions.JobFailed(messageBus, JobDefinitionId, ex);
            }
            finally
            {
                // Unregistering in finally keeps the tracker from holding on to the source and
                // target after success, failure or cancellation.
                progressTracker.UnRegister(dataSource);
                progressTracker.UnRegister(dataTarget);
            }
        }

        private IIxvaroWriter CreateIxvaroTarget(CancellationToken cancellationToken)
        {
            var dataTargetConfiguration = new IxvaroTargetConfiguration
            {
                CaseFullPath = configuration.CaseFullPath,
                CaseName = configuration.IxvaroCaseName,
                FolderStructure = configuration.FolderStructure,
                IsNewCase = configuration.CreateNewCase,
                IxvaroCaseId = configuration.IxvaroCaseId,
            };
            return ixvaroWriterFactory.Create(JobDefinitionId, dataTargetConfiguration, cancellationToken);
        }

        private IRelativityReader CreateRelativitySource(CancellationToken cancellationToken)
        {
            var relativitySourceConfiguration = new RelativityOneSourceConfiguration
            {
                BatchSize = configuration.RelativityDocumentBatchSize,
                DocumentCount = configuration.DocumentCount,
                RelativitySearchId = configuration.RelativitySearchId,
                RelativityWorkspaceId = configuration.RelativityWorkspaceId,
            };
            return relativityReaderFactory.Create(relativitySourceConfiguration, cancellationToken);
        }

        /// <summary>
        /// A job may start only when it is neither cancelled nor paused.
        /// </summary>
        private bool ReadyToRun() => jobDefinition.IsCancelled() == false && jobDefinition.IsPaused() == false;
    }
}
