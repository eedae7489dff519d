/*
 * Contract for a runnable job, tied to its definition id.
 */
using DiscoveryPortal.Domain.Jobs;

namespace DiscoveryPortal.Jobs;

public interface IJob
{
    JobDefinitionId JobDefinitionId { get; }

    /// <summary>
    /// Lets a caller check whether the job may start before it calls ExecuteAsync.
    /// </summary>
    bool CanStart();

    Task ExecuteAsync(CancellationToken cancellationToken);
}
