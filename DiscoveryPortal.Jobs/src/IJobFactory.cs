/*
 * Builds the job that runs for a given definition id.
 */
using DiscoveryPortal.Domain.Jobs;

namespace DiscoveryPortal.Jobs;

public interface IJobFactory
{
    IJob CreateJob(JobDefinitionId jobDefinition);
}
