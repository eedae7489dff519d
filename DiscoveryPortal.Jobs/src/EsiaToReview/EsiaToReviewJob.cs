/*
 * Runs a job that reads ESIA export data, compresses it, passes it through a manifest processor
 * and uploads it to Review. It then reports the job as fully complete on the message bus.
 * ExecuteAsync builds each pipeline stage from the review processor factory and chains them into
 * one Workflow in that order. ESIA credentials feed the reader. Review credentials, fetched by job
 * definition id, go into the upload settings built for both the manifest processor and the
 * container writer.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DiscoveryPortal.DalveVan;
using DiscoveryPortal.DalveVan.Upload;
using DiscoveryPortal.DalveVan.Upload.Compression;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain;
using DiscoveryPortal.Domain.Esia;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using DiscoveryPortal.Domain.Review;
using VELMELIA.Communicator;
using VELMELIA.Communicator.Functional;

#nullable enable

namespace DiscoveryPortal.Jobs.EsiaToReview;

internal sealed class EsiaToReviewJob : IJob
{
    private readonly EsiaToReviewConfiguration configuration;
    private readonly ICredentialRepository credentialManager;
    private readonly IMessageBus messageBus;
    private readonly IReviewProcessorFactory reviewProcessorFactory;

    public EsiaToReviewJob(
        JobDefinitionId jobDefinitionId,
        EsiaToReviewConfiguration configuration,
        ICredentialRepository credentialManager,
        IReviewProcessorFactory reviewProcessorFactory,
        IMessageBus messageBus)
    {
        this.JobDefinitionId = jobDefinitionId;
        this.configuration = configuration;
        this.credentialManager = credentialManager;
        this.reviewProcessorFactory = reviewProcessorFactory;
        this.messageBus = messageBus;
    }

    public JobDefinitionId JobDefinitionId { get; }

    /// <summary>
    /// The job has no start conditions and reports itself startable every time.
    /// </summary>
    public bool CanStart()
    {
        return true;
    }

    public async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        // This is created first because the same instance is both a pipeline stage and the source
        // of the Complete member passed to Execute.
        var manifestProcessor = this.CreateManifestProcessor(cancellationToken);

        // The ESIA credentials are used only by the reader; the upload uses separately fetched
        // Review credentials.
        var esiaCredentials =
            this.credentialManager.GetJobCredentials<EsiaCredentials>(this.JobDefinitionId);
        var exportManifestReader = new EsiaExportManifestReader(
                this.JobDefinitionId,
                esiaCredentials,
                this.configuration,
                new JsonConvert());

        var compressor = this.CreateCompressor(cancellationToken);
        var containerWriter = this.CreateContainerWriter(cancellationToken);

        // Stages run in this order: reader, compressor, manifest processor, container writer. The
        // writer stage is limited to SimultaneousUploads threads.
        await Workflow.WithDataSource(exportManifestReader, cancellationToken)
            .ProcessWith(compressor)
            .ProcessWith(manifestProcessor)
            .WriteTo(containerWriter, WorkflowOptions.WithThreadLimit(this.configuration.SimultaneousUploads))
            .Execute(manifestProcessor.Complete)
            .ConfigureAwait(false);

        // This runs only if the workflow finishes without throwing. Count and uploaded are both
        // set to EsiaRecordCount, so a 500-record export reports 500 of 500 at 1.00.
        MessageBusExceptions.JobProgress(
            this.messageBus,
            this.JobDefinitionId,
            new JobUploadProgress
            {
                DocumentCount = this.configuration.EsiaRecordCount,
                DocumentsUploaded = this.configuration.EsiaRecordCount,
                PercentComplete = 1.00
            });
    }

    private ICompressionProcessor CreateCompressor(CancellationToken cancellationToken)
    {
        var compressionSettings = new CompressionSettings(this.configuration.CompressionPartitionThreshold, false);
        return this.reviewProcessorFactory.CreateCompressionProcessor(this.JobDefinitionId, compressionSettings, cancellationToken);
    }

    private IContainerWriter CreateContainerWriter(CancellationToken cancellationToken)
    {
        // Each GetUploadSettings call re-reads the Review credentials and builds a new settings
        // object, so the writer and the manifest processor get separate instances.
        var uploadSettings = this.GetUploadSettings(this.configuration);
        return this.reviewProcessorFactory.CreateContainerWriter(uploadSettings, this.JobDefinitionId, this.credentialManager, cancellationToken);
    }

    private IManifestProcessor CreateManifestProcessor(CancellationToken cancellationToken)
    {
        var uploadSettings = this.GetUploadSettings(this.configuration);
        return this.reviewProcessorFactory.CreateManifestProcessor(uploadSettings, this.JobDefinitionId, this.credentialManager, cancellationToken);
    }

    private UploadSettings GetUploadSettings(EsiaToReviewConfiguration config)
    {
        var credentials = this.credentialManager.GetJobCredentials<ReviewCredentials>(this.JobDefinitionId);
        // The project type is fixed and does not depend on configuration.
        var uploadProjectType = UploadProjectType.AutoSlack;

        return new UploadSettings
        {
            Project = config.Project,
            ProjectType = uploadProjectType,
            TimeZone = config.TimeZone == null
                ? TimeZoneInfo.Local
                : TimeZoneInfo.FindSystemTimeZoneById(config.TimeZone.Id),
            UploadName = config.UploadName,
            Notes = config.Notes,
            UploadTarget = UploadTarget.Review,
            UploadSource = UploadSource.ESIA,
            UploadDataType = UploadDataType.Native,
            Credentials = credentials
        };
    }
}
