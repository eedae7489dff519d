using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using DiscoveryPortal.Jobs.Ixvaro.DataDestination;
using DiscoveryPortal.Jobs.Relativity.Source;
using DiscoveryPortal.Jobs.RelativityToIxvaro;
using VELMELIA.Communicator;
using VELMELIA.Logging;

namespace DiscoveryPortal.Jobs.RelativityOneToIxvaro;

/// <summary>
///     This job downloads (reads) native files from relativity and upload them to IXVARO using the import server.
/// </summary>
internal sealed class RelativityOneToIxvaroJob : IJob
{
    private readonly RelativityOneToIxvaroConfiguration configuration;
    private readonly JobDefinition jobDefinition;
    private readonly IJobExecutionRepository jobExecutionRepository;
    private readonly IIxvaroWriterFactory ixvaroWriterFactory;
    private readonly IMessageBus messageBus;
    private readonly IRelativityOneReaderFactory relativityOneReaderFactory;
    private ProgressTracker progressTracker;

    public RelativityOneToIxvaroJob(JobDefinition jobDefinition, RelativityOneToIxvaroConfiguration configuration,
        IJobExecutionRepository jobExecutionRepository, IMessageBus messageBus,
        IRelativityOneReaderFactory relativityOneReaderFactory, IIxvaroWriterFactory ixvaroWriterFactory)
    {
        JobDefinitionId = jobDefinition.Id;
        this.jobDefinition = jobDefinition;
        this.configuration = configuration;
        this.messageBus = messageBus;
        this.relativityOneReaderFactory = relativityOneReaderFactory;
        this.ixvaroWriterFactory = ixvaroWriterFactory;
        this.jobExecutionRepository = jobExecutionRepository;
    }

    public JobDefinitionId JobDefinitionId { get; }

    /// <summary>
    ///     Tests whether this job is ready to run.
    /// </summary>
    /// <returns>True if this job is ready to run; otherwise false.</returns>
    public bool CanStart()
    {
        return ReadyToRun();
    }

    /// <summary>
    ///     Execute job based on given job instance
    /// </summary>
    public async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        // The tracker is created per run, so counters start at zero each execution. DocumentCount
        // is the denominator for percent complete.
        progressTracker = new ProgressTracker(JobDefinitionId, messageBus, configuration.DocumentCount);

        var dataSource = CreateRelativitySource(cancellationToken);
        // Handlers are attached before the workflow starts so early progress events are not lost.
        progressTracker.Register(dataSource);

        var dataTarget = CreateIxvaroTarget(cancellationToken);
        progressTracker.Register(dataTarget);

        try
        {
            var processor = new RelativityToIxvaroTransformer(cancellationToken);
            // One thread keeps the reader, transformer and writer events sequential, which the
            // tracker's unsynchronised counters rely on.
            var options = new WorkflowOptions { Threads = 1 };

            await dataSource.WithBatchDataSource(configuration.RelativityDocumentBatchSize, cancellationToken)
                .ProcessWith(processor, options)
                .WriteTo(dataTarget, options)
                .Execute();

            // Runs only after every batch has been written; on failure the export folder is left
            // on disk.
            RemoveRelExportFolder(configuration.RelativityWorkspaceId, configuration.RelativitySearchId);

            Log.Info("RelativityOneToIxvaroJob has completed.");
        }
        catch (Exception e)
        {
            // Any failure is recorded as one document error keyed by case name, then the job is
            // reported failed; the exception is not rethrown.
            var error = new JobDocumentError
            {
                Identifier = configuration.IxvaroCaseName,
                Message = e.Message
            };
            jobExecutionRepository.LogDocumentError(JobDefinitionId, new List<JobDocumentError> { error });
            MessageBusExceptions.JobFailed(messageBus, JobDefinitionId, e);
        }
        finally
        {
            // Detach handlers in every outcome so the tracker does not keep the reader and writer
            // alive or receive late events.
            progressTracker.UnRegister(dataSource);
            progressTracker.UnRegister(dataTarget);
        }
    }

    /// <summary>
    ///     Delete temp export folder. Currently called only on job success.
    /// </summary>
    public static void RemoveRelExportFolder(int workspaceId, int searchId)
    {
        // The folder name is derived from the ids, e.g. workspace 1017 and search 42 give
        // "1017-42" under the temp path.
        var exportDir = Path.Combine(Path.GetTempPath(), $"{workspaceId}-{searchId}");
        // Fire-and-forget: the caller does not wait, and deletion errors are only logged.
        // Exceptions other than IO and access errors are unobserved.
        Task.Run(() =>
        {
            try
            {
                //Originally, we cleared this out right after successfully uploading all the files to IXVARO.
                //Unfortunately, the IXVARO file system seems to be a bit delayed, and we were sometimes unable to connect 
                //to those files before the time it took to synchronize. 
                //We are doing this on job completion to ensure those files remain available.
                //For errors resulting from locked directories, we log the exception; such events are inconsequential,
                //as any errors encountered may simply be due to human activity within the directory.
                if (Directory.Exists(exportDir))
                {
                    Directory.Delete(exportDir, true);
                }
            }
            catch (IOException e)
            {
                Log.Error($"Failed to delete export directory {exportDir}. Exception: {e.ToLogMessage()}");
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Error($"Failed to delete export directory {exportDir} due to unauthorized access. " +
                          $"Exception: {e.ToLogMessage()}");
            }
        });
    }

    private IIxvaroWriter CreateIxvaroTarget(CancellationToken cancellationToken)
    {
        var targetConfiguration = new IxvaroTargetConfiguration
        {
            CaseFullPath = configuration.CaseFullPath,
            CaseName = configuration.IxvaroCaseName,
            FolderStructure = configuration.FolderStructure,
            IsNewCase = configuration.CreateNewCase,
            IxvaroCaseId = configuration.IxvaroCaseId,
            TagName = configuration.SearchName
        };

        return ixvaroWriterFactory.Create(JobDefinitionId, targetConfiguration, cancellationToken);
    }

    private IRelativityOneReader CreateRelativitySource(CancellationToken cancellationToken)
    {
        var readerConfiguration = new RelativityOneSourceConfiguration
        {
            BatchSize = configuration.RelativityDocumentBatchSize,
            DocumentCount = configuration.DocumentCount,
            RelativitySearchId = configuration.RelativitySearchId,
            RelativityWorkspaceId = configuration.RelativityWorkspaceId
        };

        return relativityOneReaderFactory.Create(readerConfiguration, cancellationToken);
    }

    private bool ReadyToRun()
    {
        // A job is runnable only when neither cancelled nor paused.
        return !jobDefinition.IsCancelled() && !jobDefinition.IsPaused();
    }
}
