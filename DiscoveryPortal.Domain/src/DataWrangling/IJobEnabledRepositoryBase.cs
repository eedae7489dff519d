/*
 * Job operations shared by wrangler repositories: cancelling or deleting a request by job ID, and
 * listing jobs.
 */
using DiscoveryPortal.Domain.DataWrangling.Definitions;
using DiscoveryPortal.Domain.Jobs;

namespace DiscoveryPortal.Domain.DataWrangling;

public interface IJobEnabledRepositoryBase
{
    bool CancelRequest(JobDefinitionId jobId);

    bool DeleteRequest(JobDefinitionId jobId);

    IList<WranglerBaseJobDefinition> GetJobs();
}
