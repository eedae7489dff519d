using DiscoveryPortal.Domain.Configuration;

namespace DiscoveryPortal.Jobs;

/// <summary>
/// This adds no members to ISettingsReader; it gives the JobRunnerSettings reader its own type.
/// </summary>
public interface IJobRunnerSettingsReader : ISettingsReader<JobRunnerSettings>
{
}
