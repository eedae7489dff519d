/*
 * Starts a job runner that stops when the token is cancelled.
 */
using DiscoveryPortal.Domain.Jobs;
using System.Threading;

namespace DiscoveryPortal.Jobs;

public interface IJobRunnerProcess
{
    void Start(CancellationToken token);
}
