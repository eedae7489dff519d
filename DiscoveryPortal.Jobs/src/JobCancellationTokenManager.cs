/*
 * Hands each job a cancellation token that fires when that job is cancelled, aborted or paused
 * over the message bus, or when the shared base token fires. The manager subscribes itself to the
 * bus in its constructor, and the handlers look jobs up in the same dictionary that
 * GetCancellationToken fills.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;

namespace DiscoveryPortal.Jobs;

internal class JobCancellationTokenManager : 
    IMessageListener<JobCancelled>, 
    IMessageListener<JobAborted>,
    IMessageListener<JobPaused>
{
    private readonly CancellationToken baseToken;
    private readonly Dictionary<JobDefinitionId, JobToken> cancellationTokenSources = new ();

    public JobCancellationTokenManager(IMessageBus messageBus, CancellationToken baseToken)
    {
        this.baseToken = baseToken;
        messageBus.Subscribe(this);
    }

    public CancellationToken GetCancellationToken(JobDefinitionId jobDefinitionId)
    {
        // Requesting a token again for the same job cancels the earlier token, so any earlier run
        // still holding it stops before it is replaced.
        if (cancellationTokenSources.TryGetValue(jobDefinitionId, out var existingToken))
        {
            existingToken.JobTokenSource.Cancel();
            cancellationTokenSources.Remove(jobDefinitionId);
        }

        var jobCancellation = new CancellationTokenSource();
        // The linked token fires if either the per-job source or the base token is cancelled.
        var linkedCancellation = CancellationTokenSource.CreateLinkedTokenSource(jobCancellation.Token, baseToken);
        var jobToken = new JobToken(jobCancellation, linkedCancellation);
        cancellationTokenSources.Add(jobDefinitionId, jobToken);
        return jobToken.LinkedSource.Token;
    }

    public void Handle(JobAborted message)
        => CancelJob(message.Id);

    public void Handle(JobCancelled message)
        => CancelJob(message.Id);

    public void Handle(JobPaused message)
        => CancelJob(message.Id);

    /// <summary>
    /// Pause is handled the same as cancel. The entry stays in the dictionary, and an id that has
    /// no token yet is silently ignored.
    /// </summary>
    private void CancelJob(JobDefinitionId jobDefinitionId)
    {
        if (cancellationTokenSources.TryGetValue(jobDefinitionId, out var token))
        {
            token.JobTokenSource.Cancel();
        }
    }

    private record JobToken(CancellationTokenSource JobTokenSource, CancellationTokenSource LinkedSource);
}
