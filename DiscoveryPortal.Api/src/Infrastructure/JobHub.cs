/*
 * SignalR hub that sends every client the full list of job definitions from JobManager each time
 * it connects or reconnects. The public constructor gets its broadcaster from
 * JobBroadcaster.Instance for the given message bus.
 */
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using Microsoft.AspNet.SignalR;

namespace DiscoveryPortal.Api.Infrastructure;

public class JobHub : Hub
{
    private readonly IJobBroadcaster jobBroadcaster;
    private readonly JobManager jobManager;

    public JobHub(
       JobManager jobManager,
        IMessageBus messageBus
    ) : this(
        JobBroadcaster.Instance(messageBus),
        jobManager
    )
    {

    }

    private JobHub(
        IJobBroadcaster jobBroadcaster,
        JobManager jobManager
    ) {
        this.jobBroadcaster = jobBroadcaster;
        this.jobManager = jobManager;
    }

    public override async Task OnConnected()
    {
        await base.OnConnected();
        await InitializeJobs();
    }

    public override async Task OnReconnected()
    {
        await base.OnReconnected();
        await InitializeJobs();
    }

    /// <summary>
    /// The jobs are copied into a list first, so the broadcaster gets one fixed snapshot.
    /// </summary>
    private async Task InitializeJobs()
    {
        List<JobDefinition> jobs = jobManager.GetAllJobs().ToList();
        await jobBroadcaster.JobsLoaded(jobs);
    }
}
