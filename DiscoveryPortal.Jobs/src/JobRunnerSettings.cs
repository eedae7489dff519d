/*
 * Job runner settings: a maximum concurrent job count, default 2, and a 5-second default pause
 * between polling passes.
 */
using DiscoveryPortal.Domain.Configuration;

namespace DiscoveryPortal.Jobs;

public sealed record JobRunnerSettings : IApplicationSettings
{
    public int MaxConcurrentJobs { get; init; } = 2;
    public int TaskIterationWaitSeconds { get; init; } = 5;
}
