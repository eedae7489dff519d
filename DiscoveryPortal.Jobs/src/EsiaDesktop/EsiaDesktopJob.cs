/*
 * Runs one upload job in a single pipeline. It reads native file groups and an export manifest
 * (fetched with the job's ESIA credentials) as two data sources, then sends them through progress
 * tracking, compression and manifest processing. Finally it writes them to containers using at
 * most SimultaneousUploads parallel writers. The container writer and the manifest processor each
 * get UploadSettings whose project type and target follow the configured document type. After the
 * pipeline finishes, a final progress message reports every configured document as uploaded.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DiscoveryPortal.DalveVan;
using DiscoveryPortal.DalveVan.Authentication;
using DiscoveryPortal.DalveVan.Upload;
using DiscoveryPortal.DalveVan.Upload.Compression;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain;
using DiscoveryPortal.Domain.Esia;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using DiscoveryPortal.Domain.Native;
using DiscoveryPortal.Domain.Review;
using DiscoveryPortal.Jobs.EsiaDesktop.Configuration;
using DiscoveryPortal.Jobs.Review;
using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs.EsiaDesktop
{
    internal sealed class EsiaDesktopJob : IJob
    {
        private readonly AuthenticationManager authenticationManager;
        private readonly EsiaDesktopConfiguration configuration;
        private readonly ICredentialRepository credentialManager;
        private readonly IMessageBus messageBus;
        private readonly IReviewProcessorFactory reviewProcessorFactory;

        public EsiaDesktopJob(JobDefinitionId jobDefinitionId, EsiaDesktopConfiguration configuration,
            ICredentialRepository credentialManager, IReviewProcessorFactory reviewProcessorFactory,
            ReviewSettings reviewSettings, IMessageBus messageBus, AuthenticationManager authenticationManager)
        {
            JobDefinitionId = jobDefinitionId;
            this.configuration = configuration;
            this.credentialManager = credentialManager;
            this.reviewProcessorFactory = reviewProcessorFactory;
            this.messageBus = messageBus;
            this.authenticationManager = authenticationManager;
        }

        public JobDefinitionId JobDefinitionId { get; }

        public bool CanStart() => true;

        public async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // The tracker is created first because the compressor and the container writer
            // register with it below, and it is also a pipeline stage itself.
            ProgressTracker progressTracker = new(JobDefinitionId, messageBus);

            EsiaCredentials esiaCredentials = credentialManager.GetJobCredentials<EsiaCredentials>(JobDefinitionId);
            // The manifest processor is built before the pipeline because its Complete method is
            // passed to Execute at the end.
            IManifestProcessor manifestProcessor = CreateManifestProcessor(cancellationToken);

            var dataReaders = new System.Collections.Generic.List<IFileGroupReader>();

            // Null entries are dropped. Cast throws InvalidCastException if any remaining group is
            // not a FileGroup, and ToList evaluates the sequence once, here.
            var fileGroups = configuration.NativeGroups.Where(f => f != null).Cast<FileGroup>().ToList();
            dataReaders.Add(new FileGroupReader(fileGroups));

            // This reader is the second data source, running alongside the file groups; it is
            // given the job's ESIA credentials, the configuration and a JSON converter.
            var exportManifestReader = new EsiaDesktopExportManifestReader(JobDefinitionId, esiaCredentials, configuration, new JsonConvert());
            dataReaders.Add(exportManifestReader);

            var compressionProcessor = CreateCompressor(cancellationToken);
            progressTracker.Register(compressionProcessor);

            var containerWriter = CreateContainerWriter(cancellationToken);
            progressTracker.Register(containerWriter);

            // Items pass the tracker, then compression and manifest processing with no thread
            // limit; only the final write is capped at SimultaneousUploads threads.
            await dataReaders
                .WithMultipleDataSources(cancellationToken)
                .ProcessWith(progressTracker)
                .ProcessWith(compressionProcessor, WorkflowOptions.Unlimited)
                .ProcessWith(manifestProcessor, options: WorkflowOptions.Unlimited)
                .WriteTo(containerWriter, WorkflowOptions.WithThreadLimit(configuration.SimultaneousUploads))
                .Execute(manifestProcessor.Complete)
                .ConfigureAwait(false);

            // This is sent only if the pipeline completes without throwing. The values are set
            // rather than measured: a DocumentCount of 250 reports 250 of 250 at 1.0.
            MessageBusExceptions.JobProgress(messageBus, JobDefinitionId,
                new JobUploadProgress
                {
                    DocumentCount = configuration.DocumentCount,
                    DocumentsUploaded = configuration.DocumentCount,
                    PercentComplete = 1.0
                });
        }

        private ICompressionProcessor CreateCompressor(CancellationToken cancellationToken)
        {
            // The partition threshold comes straight from configuration, and the processor is tied
            // to this job id and cancellation token.
            var settings = new CompressionSettings(configuration.CompressionPartitionThreshold, false);
            return reviewProcessorFactory.CreateCompressionProcessor(JobDefinitionId, settings, cancellationToken);
        }

        private IContainerWriter CreateContainerWriter(CancellationToken cancellationToken)
        {
            UploadSettings settings = GetUploadSettings(configuration);
            return reviewProcessorFactory.CreateContainerWriter(settings, JobDefinitionId, credentialManager,
                cancellationToken);
        }

        private IManifestProcessor CreateManifestProcessor(CancellationToken cancellationToken)
        {
            UploadSettings settings = GetUploadSettings(configuration);
            return reviewProcessorFactory.CreateManifestProcessor(settings, JobDefinitionId, credentialManager,
                cancellationToken);
        }

        /// <summary>
        /// This is called twice per run, once for the container writer and once for the manifest
        /// processor. Each call builds a separate settings object and reads both credential sets
        /// from the repository again.
        /// </summary>
        private UploadSettings GetUploadSettings(EsiaDesktopConfiguration config)
        {
            var esiaCredentials = credentialManager.GetJobCredentials<EsiaCredentials>(JobDefinitionId);
            var reviewCredentials = credentialManager.GetJobCredentials<ReviewCredentials>(JobDefinitionId);

            // Unlisted document types fall back to the ESIA project type, as do LoadFiles and Others.
            UploadProjectType projectType = configuration.DocumentType switch
            {
                DocumentType.LoadFiles => UploadProjectType.AutoSlack,
                DocumentType.Json => UploadProjectType.AutoLoadFile,
                DocumentType.Others => UploadProjectType.AutoSlack,
                DocumentType.UFDR => UploadProjectType.AutoUfdr,
                DocumentType.SlackThroughReview => UploadProjectType.AutoQuaroVikSlack,
                DocumentType.UfdrThroughReview => UploadProjectType.AutoQuaroVikUfdr,
                _ => UploadProjectType.AutoSlack
            };

            // For example, UfdrThroughReview gives project type AutoQuaroVikUfdr and target
            // Review, while Json gives AutoLoadFile and target EsiaDesktop. A null TimeZone means
            // the host's local zone; otherwise FindSystemTimeZoneById throws if the host has no
            // zone with that id.
            var uploadSettings = new UploadSettings
            {
                Project = new Project
                {
                    Id = config.Project.Id,
                    Name = config.Project.Name
                },
                ProjectType = projectType,
                TimeZone = config.TimeZone == null
                    ? TimeZoneInfo.Local
                    : TimeZoneInfo.FindSystemTimeZoneById(config.TimeZone.Id),
                UploadName = config.UploadName,
                Notes = config.Notes,
                UploadTarget = configuration.DocumentType is DocumentType.UFDR or DocumentType.UfdrThroughReview
                    ? UploadTarget.Review
                    : UploadTarget.EsiaDesktop,
                UploadSource = UploadSource.NativeFiles,
                UploadDataType = UploadDataType.Native,
                Credentials = reviewCredentials,
                EsiaCredentials = esiaCredentials
            };

            return uploadSettings;
        }
    }
}
