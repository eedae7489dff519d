/*
 * Moves documents from a source case export into a target workspace and reports combined progress.
 * ExecuteAsync builds a field map from the configured mappings and opens a batched reader over the
 * export. It then runs a single-threaded workflow that reads, transforms and writes each batch.
 * The job subscribes to the message bus when constructed. From then on, Handle turns incoming
 * progress for this job into upload progress, using file counts fetched once exporting has begun.
 * ProgressTracker, fileCounts and maxDocsUploaded carry that state between ExecuteAsync and
 * Handle, and ExecuteAsync resets the tracker and the maximum at the start of each run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Jobs.Communicator;
using DiscoveryPortal.Jobs.Ixvaro;
using DiscoveryPortal.Jobs.Ixvaro.DataSource;
using DiscoveryPortal.Jobs.Relativity.Destination;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Fields;
using VELMELIA.Communicator;
using VELMELIA.Logging;

namespace DiscoveryPortal.Jobs.IxvaroToRelativity;

internal sealed class IxvaroToRelativityJob : IJob, IFilteredMessageListener<JobProgress, JobDefinitionId>
{
    private readonly IxvaroToRelativityConfiguration configuration;

    private readonly JobDefinition jobDefinition;

    private readonly IIxvaroDataReaderFactory ixvaroDataSourceFactory;

    private readonly IIxvaroExporter ixvaroExporter;

    private readonly IIxvaroReadyToRun ixvaroReadyToRun;

    private readonly IMessageBus messageBus;

    private readonly IRelativityWriterFactory relativityWriterFactory;

    /// <summary>
    /// Null until Handle fetches counts from the exporter; it is fetched again while all three
    /// counts are zero.
    /// </summary>
    private FileCounts fileCounts;

    /// <summary>
    /// Highest upload count seen in this run, so the upload figure reported for native and text
    /// files never goes backwards.
    /// </summary>
    private int maxDocsUploaded;

    private ProgressTracker progressTracker;

    public IxvaroToRelativityJob(
        JobDefinition jobDefinition,
        IxvaroToRelativityConfiguration configuration,
        IxvaroExportJobConfiguration exportConfiguration,
        IMessageBus messageBus,
        IIxvaroDataReaderFactory ixvaroDataSourceFactory,
        IIxvaroExporter ixvaroExporter,
        IIxvaroReadyToRun ixvaroReadyToRun,
        IRelativityWriterFactory relativityWriterFactory)
    {
        this.JobDefinitionId = jobDefinition.Id;
        this.jobDefinition = jobDefinition;

        this.configuration = configuration;
        this.messageBus    = messageBus;
        this.ixvaroDataSourceFactory = ixvaroDataSourceFactory;
        this.ixvaroExporter = ixvaroExporter;
        this.ixvaroReadyToRun = ixvaroReadyToRun;
        this.relativityWriterFactory = relativityWriterFactory;

        // Subscribing here means Handle can receive messages from construction onward, not just
        // while ExecuteAsync runs.
        this.messageBus.Subscribe(this);
    }

    /// <summary>
    /// The bus uses this value to deliver only progress messages tagged with this job's id.
    /// </summary>
    public JobDefinitionId FilterValue => JobDefinitionId;

    public JobDefinitionId JobDefinitionId { get; }

    object IFilteredMessageListener.FilterValue => FilterValue;

    public void Handle(JobProgress message)
    {
        // Messages that already carry a percentage are ignored; only those without one are turned
        // into the upload progress published below.
        if (message.Progress.PercentComplete.HasValue) return;

        // File counts are requested only after at least one file has been exported, and again on
        // later messages while every count is still zero.
        if (progressTracker.FilesExported > 0 && (fileCounts?.NativeFileCount ?? 0) == 0 && (fileCounts?.TextFileCount ?? 0) == 0 && (fileCounts?.ImageFileCount ?? 0) == 0)
        {
            fileCounts = ixvaroExporter.GetFileCounts(configuration.IxvaroCaseId, configuration.IxvaroExportId);
        }

        // Raw uploaded counts are rescaled to file units so they can be compared with the file
        // totals.
        int docsUploaded = GetDocumentsUploaded(message.Progress.DocumentsUploaded ?? 0, message.Progress.UploadingImages);

        messageBus.JobProgress(JobDefinitionId, new JobUploadProgress
                                                {
                                                    UploadingImages  = message.Progress.UploadingImages,
                                                    DocumentsUploaded = docsUploaded,
                                                    PercentComplete  = fileCounts != null ? GetPercentComplete(docsUploaded) : 0d,
                                                    Status = GetStatus(progressTracker.FilesExported, docsUploaded, fileCounts != null ? (fileCounts.NativeFileCount + fileCounts.TextFileCount + fileCounts.ImageFileCount) : 0),
                                                });
        Log.Trace($"DocumentsUploaded: {docsUploaded}; UploadingImages: {message.Progress.UploadingImages}");
    }
    
    public bool CanStart() => ReadyToRun();

    public async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        progressTracker = new ProgressTracker(JobDefinitionId, messageBus);
        progressTracker.Register(ixvaroExporter);
        maxDocsUploaded = 0;

        FieldMap fieldMap = CreateFieldMap();

        // First throws if no mapping targets an identifier field, so the configuration must
        // contain one.
        IxvaroField identityField = configuration.MappedFields.Where(f => f.Target.IsIdentifier)
                                                           .Select(f => f.Source)
                                                           .First();

        // A rerun after a fatal error retries only the errored documents, unless that error was a
        // duplicate identity value.
        IIxvaroDataReader ixvaroDocumentReader = ixvaroDataSourceFactory.Create(JobDefinitionId,
                                                                        new IxvaroDataSourceConfiguration
                                                                        {
                                                                            DocumentBatchSize  = configuration.IxvaroDocumentBatchSize,
                                                                            CaseId             = configuration.IxvaroCaseId,
                                                                            ExportId           = configuration.IxvaroExportId,
                                                                            FieldsToRead       = configuration.MappedFields.Select(f => f.Source.Id).ToList(),
                                                                            IdentityField      = identityField,
                                                                            ExportNativesAsLinks = configuration.RelativityConfiguration.NativeFileMode == RelativityEnums.RelativityNativeFileCopyModeEnum.SetFileLinks,
                                                                            IncludeFullText    = configuration.IxvaroExportDefinition.IncludeFullText,
                                                                            ProductionMode     = jobDefinition.Status.Equals(JobStatusEnum.Fatal) && !jobDefinition.FatalExceptionMessage.Contains(typeof(NonUniqueIdentityValueException).FullName ?? "") ? IxvaroProductionMode.RetryErrors : IxvaroProductionMode.AllDocuments,
                                                                            VirtualPathRoot    = configuration.RelativityFolder,
                                                                            IxvaroExportDefinition = configuration.IxvaroExportDefinition,
                                                                            KeepOriginalFolderStructure = configuration.IxvaroExportDefinition.KeepOriginalFolderStructure
                                                                        },
                                                                        ixvaroExporter,
                                                                        cancellationToken);

        IRelativityWriter relativityTarget = CreateRelativityTarget(cancellationToken);
        // Fatal failures raised by the writer are reported as job failures; the handler is
        // detached in finally so it does not outlive this run.
        relativityTarget.OnFatalFailure += HandleFatalFailure;

        try
        {
            IxvaroToRelativityTransformer transformer = CreateTransformer(fieldMap, cancellationToken);
            var options = new WorkflowOptions
                          {
                              Threads = 1
                          };
            // Reading, transforming and writing are chained, and both processing stages run on one
            // thread.
            await Workflow.WithBatchDataSource(ixvaroDocumentReader, configuration.IxvaroDocumentBatchSize, cancellationToken)
                          .ProcessWith(transformer, options)
                          .WriteTo(relativityTarget, options)
                          .Execute();

            Log.Info("IxvaroToRelativityJob has completed");
            // Reached only when the workflow finishes without throwing; if it throws, the export
            // stays in place.
            progressTracker.Unregister(ixvaroExporter);
            ixvaroExporter.RemoveExport(configuration.IxvaroCaseId, configuration.IxvaroExportId);
        }
        catch (NonUniqueIdentityValueException exception)
        {
            messageBus.JobFailed(JobDefinitionId, exception);
        }
        finally
        {
            relativityTarget.OnFatalFailure -= HandleFatalFailure;
        }
    }

    public void HandleFatalFailure(RelativityFatalFailure message) => messageBus.JobFailed(JobDefinitionId, message.Exception);

    /// <summary>
    /// Only the entry list is passed on; the family field in the map is discarded.
    /// </summary>
    private static IxvaroToRelativityTransformer CreateTransformer(FieldMap fieldMap, CancellationToken cancellationToken)
    {
        (IReadOnlyCollection<FieldMapEntry> map, _) = fieldMap;
        return new IxvaroToRelativityTransformer(map, cancellationToken);
    }

    /// <summary>
    /// Example with 20 total files: 0 exported gives Initializing, 5 exported and 0 uploaded gives
    /// Exporting, 12 exported and 3 uploaded gives Exporting &amp; Uploading, and 20 exported gives
    /// Uploading.
    /// </summary>
    private static string GetStatus(int exportCount, int uploadCount, int totalDocuments)
    {
        if (exportCount == 0) return "Initializing";
        if (uploadCount == 0) return "Exporting";
        if (exportCount != totalDocuments) return "Exporting & Uploading";
        return "Uploading";
    }

    /// <summary>
    /// The family field is the target of the mapping whose source is the parent id field. If
    /// several mappings match, the last one wins, and if none match it stays null.
    /// </summary>
    private FieldMap CreateFieldMap()
    {
        RelativityField familyField = null;
        var fieldMap = new List<FieldMapEntry>();
        foreach (IxvaroToRelativityFieldMapping mapping in configuration.MappedFields)
        {
            RelativityField target = mapping.Target;

            if (mapping.Source.Id == IxvaroFieldIds.ParentId) familyField = target;

            var entry = new FieldMapEntry(mapping.Source.Id.ToFieldId(), target.Id.ToFieldId());
            fieldMap.Add(entry);
        }

        return new FieldMap(fieldMap, familyField);
    }

    private IRelativityWriter CreateRelativityTarget(CancellationToken cancellationToken)
    {
        var configuration = new RelativityDestinationConfiguration
                            {
                                BatchSize = this.configuration.IxvaroDocumentBatchSize,
                                NativeFileMode = this.configuration.RelativityConfiguration.NativeFileMode,
                                OverwriteMode = this.configuration.RelativityConfiguration.OverwriteMode,
                                RelativityWorkspaceId = (int)this.configuration.RelativityWorkspaceId,
                                Source = SourceApplication.IXVARO
                            };
        return relativityWriterFactory.Create(jobDefinition, configuration, cancellationToken);
    }

    /// <summary>
    /// Converts the writer's document count into files uploaded, assuming native and text files
    /// upload side by side before images. Example with 10 native and 6 text files: 4 documents
    /// become 8, 8 become 12 + 2 = 14, and 12 are capped at 16. While images upload, the image
    /// count is added on top of 16.
    /// </summary>
    private int GetDocumentsUploaded(int documentsUploaded, bool uploadingImages)
    {
        if (fileCounts == null) return documentsUploaded;

        if (uploadingImages) return fileCounts.NativeFileCount + fileCounts.TextFileCount + documentsUploaded;

        // With an image-only export and no images uploading yet, nothing is counted.
        if ((fileCounts.NativeFileCount == 0 && fileCounts.TextFileCount == 0) && fileCounts.ImageFileCount > 0) return 0;

        documentsUploaded = Math.Max(maxDocsUploaded, documentsUploaded);
        maxDocsUploaded = documentsUploaded;

        if (documentsUploaded == 0) return 0;

        int two = Math.Min(fileCounts.NativeFileCount, fileCounts.TextFileCount);
        int topTwo = Math.Max(fileCounts.NativeFileCount, fileCounts.TextFileCount);

        if (two == 0)
        {
            // Either Native or Text File count = 0.
            return documentsUploaded;
        }

        if (documentsUploaded <= two)
        {
            // Native File Count == Text File Count during the importing and uploading of native & text files.
            return documentsUploaded * 2;
        }
        if (documentsUploaded <= topTwo)
        {
            // Native File Count != Text File Count as some Native or Text files have completed uploading.
            return (two * 2) + (documentsUploaded - two);
        }

        return (fileCounts.NativeFileCount + fileCounts.TextFileCount);
    }

    /// <summary>
    /// The result is the mean of the exported fraction and the uploaded fraction, both over total
    /// files. Example: 20 files, 20 exported and 10 uploaded gives (1 + 0.5) / 2 = 0.75.
    /// </summary>
    private double GetPercentComplete(int documentsUploaded) => (((double)(progressTracker.FilesExported) / (fileCounts.NativeFileCount + fileCounts.TextFileCount + fileCounts.ImageFileCount)) + ((double)(documentsUploaded) / (fileCounts.NativeFileCount + fileCounts.TextFileCount + fileCounts.ImageFileCount))) / 2.0;

    private bool ReadyToRun()
    {
        // A cancelled or paused job definition may not start.
        if (jobDefinition.IsCancelled() || jobDefinition.IsPaused()) return false;

        return true;
    }

    private sealed record FieldMap(IReadOnlyCollection<FieldMapEntry> Map, RelativityField FamilyField);
}
