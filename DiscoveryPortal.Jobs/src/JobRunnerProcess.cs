/*
 * Polls a job queue in a loop and launches jobs that are ready as background tasks. Start sleeps,
 * checks for free processing slots and queued entries, then has the factory build each queued
 * definition until one says it can start. That job runs on the thread pool with its own token from
 * JobCancellationTokenManager. Start, completion and failure are reported through
 * MessageBusExceptions helpers. An EngineShutdownMessage sets a flag that ends the loop and stops
 * pending tasks from running their jobs.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DiscoveryPortal.Domain.Messages;
using VELMELIA.Logging;

namespace DiscoveryPortal.Jobs;

internal class JobRunnerProcess : IMessageListener<EngineShutdownMessage>, IJobRunnerProcess
{
    private readonly IJobFactory jobFactory;
    private readonly IJobUpdateWriter jobUpdateWriter;
    private readonly IMessageBus messageBus;
    private readonly JobQueue queue;
    private readonly JobRunnerSettings settings;
    /// <summary>
    /// Written by the bus handler and read by the loop and by job tasks. Nothing resets it, so once
    /// set, shutdown cannot be undone.
    /// </summary>
    private bool shutdownRequested;

    public JobRunnerProcess(
        JobRunnerSettings settings,
        IMessageBus messageBus,
        IJobFactory jobFactory,
        IJobUpdateWriter jobUpdateWriter,
        JobQueue queue)
    {
        this.jobFactory = jobFactory;
        this.messageBus = messageBus;
        this.settings = settings;
        this.queue = queue;
        this.jobUpdateWriter = jobUpdateWriter;
        // Subscribing in the constructor means a shutdown sent before Start is called still stops
        // the loop on its first pass.
        this.messageBus.Subscribe<EngineShutdownMessage>(this);
    }

    public void Handle(EngineShutdownMessage message)
    {
        shutdownRequested = true;
    }

    public void Start(CancellationToken token)
    {
        var tokensManager = new JobCancellationTokenManager(messageBus, token);
        Log.Info($"Starting job runner, max jobs: {settings.MaxConcurrentJobs}, wait seconds: {settings.TaskIterationWaitSeconds}");
        // Blocks the calling thread until the token is cancelled or shutdown is flagged. Each pass
        // starts at most one job, so with the default 5-second wait, two ready jobs start about 5
        // seconds apart.
        while (!token.IsCancellationRequested)
        {
            if (shutdownRequested)
            {
                break;
            }

            Sleep();
            if (!CanAttemptAnotherJob())
            {
                continue;
            }

            var job = GetQueuedJob();
            if (job == null)
            {
                continue;
            }

            StartJob(job, tokensManager.GetCancellationToken(job.JobDefinitionId));
        }
    }

    private bool CanAttemptAnotherJob()
    {
        // Checked again because shutdown can arrive during the sleep that comes just before this
        // call.
        if (shutdownRequested)
        {
            return false;
        }

        if (!queue.HasAvailableProcessingSlots)
        {
            Log.Trace("Too many jobs already running.");
            return false;
        }

        if (queue.QueuedJobs.Any())
        {
            return true;
        }

        Log.Debug("No jobs in queue");
        return false;
    }

    private IJob GetQueuedJob()
    {
        // A new job object is built for each queued definition on every pass. The first whose
        // CanStart is true is returned, and null means none can start yet.
        foreach (var jobDefinition in queue.QueuedJobs)
        {
            try
            {
                var job = jobFactory.CreateJob(jobDefinition.Id);
                if (job.CanStart())
                {
                    return job;
                }
            }
            catch (Exception ex)
            {
                // A definition that throws is reported as failed and skipped, so the scan goes on
                // to later entries.
                Log.Error($"Failed to validate ability to start job {jobDefinition.Id}, error: {ex.ToLogMessage()}");
                MessageBusExceptions.JobFailed(messageBus, jobDefinition.Id, ex);
            }
        }

        return null;
    }

    private void Sleep()
    {
        Thread.Sleep(TimeSpan.FromSeconds(settings.TaskIterationWaitSeconds));
    }

    private void StartJob(IJob job, CancellationToken cancellationToken)
    {
        // Start does not await this task, so polling goes on while the job runs.
        Task.Run(async () =>
        {
            // The task may begin after shutdown was flagged, in which case it exits without
            // reporting anything.
            if (shutdownRequested)
            {
                return;
            }

            Log.Info($"{nameof(JobRunnerProcess)} found job {job.JobDefinitionId} that is ready to run");

            try
            {
                MessageBusExceptions.JobStarted(messageBus, job.JobDefinitionId);
                await job.ExecuteAsync(cancellationToken);
                MessageBusExceptions.JobCompleted(messageBus, job.JobDefinitionId);
            }
            catch (OperationCanceledException cancelException)
            {
                // Cancellation is only logged; neither completion nor failure is reported for it.
                Log.Debug($"Job {job.JobDefinitionId} was cancelled by cancelation token, {cancelException.ToLogMessage()}");
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to execute job, error: {ex.ToLogMessage()}");
                MessageBusExceptions.JobFailed(messageBus, job.JobDefinitionId, ex);
            }
        }, cancellationToken);
    }
}
