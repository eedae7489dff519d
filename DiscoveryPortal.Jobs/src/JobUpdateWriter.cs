/*
 * Turns job lifecycle messages from the bus into calls on a shared JobProgressManager, and
 * subscribes itself to the bus when constructed. Every handler makes its manager call under one
 * exclusive write lock, so updates from concurrent job tasks are applied one at a time.
 */
using System;
using System.Threading;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;

namespace DiscoveryPortal.Jobs;

internal sealed class JobUpdateWriter : IJobUpdateWriter, 
    IMessageListener<JobStarted>,
    IMessageListener<JobCompleted>,
    IMessageListener<JobFailed>,
    IMessageListener<JobProgress>,
    IMessageListener<JobWaitingForExternal>,
    IMessageListener<LicensingFailure>,
    IMessageListener<JobStatusChanged>
{
    private readonly JobProgressManager jobManager;
    /// <summary>
    /// Built with the default no-recursion policy, so a manager call that re-enters a handler on
    /// the same thread throws instead of deadlocking.
    /// </summary>
    private readonly ReaderWriterLockSlim readerWriterLock = new();

    public JobUpdateWriter(JobProgressManager jobManager, IMessageBus messageBus)
    {
        this.jobManager = jobManager;
        messageBus.Subscribe(this);
    }

    public void Handle(JobCompleted message)
    {
        WriteLock(() =>
        {
            jobManager.CompleteJob(message.Id);
        });
    }

    public void Handle(JobFailed message)
    {
        WriteLock(() =>
        {
            jobManager.FatalFailure(message.Id, message.Exception);
        });
    }

    public void Handle(JobProgress message)
    {
        WriteLock(() =>
        {
            jobManager.UpdateJobUploadProgress(message.Id, message.Progress);
        });
    }

    public void Handle(JobStarted message)
    {
        WriteLock(() =>
        {
            jobManager.JobStarted(message.Id);
        });
    }

    public void Handle(JobStatusChanged message)
    {
        WriteLock(() =>
        {
            jobManager.ChangeStatusMessage(message.Id, message.Message);
        });
    }

    public void Handle(JobWaitingForExternal message)
    {
        WriteLock(() =>
        {
            jobManager.WaitingForExternal(message.Id, message.Status);
        });
    }

    public void Handle(LicensingFailure message)
    {
        WriteLock(() =>
        {
            jobManager.LicenseDisconnected(message.Id);
        });
    }

    private void WriteLock(Action p)
    {
        readerWriterLock.EnterWriteLock();
        try
        {
            p?.Invoke();
        }
        finally
        {
            readerWriterLock.ExitWriteLock();
        }
    }
}
