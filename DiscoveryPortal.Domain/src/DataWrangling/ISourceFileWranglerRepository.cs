/*
 * A source file retrieval contract: a retrieval request yields a job ID, and that ID then keys the
 * result lookups, the requested PST paths and the results dictionary.
 */
using DiscoveryPortal.Domain.DataWrangling.Configs;
using DiscoveryPortal.Domain.DataWrangling.DataObjects;
using DiscoveryPortal.Domain.DataWrangling.Results;
using DiscoveryPortal.Domain.Jobs;

namespace DiscoveryPortal.Domain.DataWrangling;

public interface ISourceFileWranglerRepository
    : IJobEnabledRepositoryBase
{
    /// <summary>
    /// Results indexed by the job IDs that RequestRetrieveSources returned.
    /// </summary>
    IDictionary<JobDefinitionId, WranglerRetrieveSourcesResult> RetrieveSourcesResults { get; }

    bool GetRequestedPstFilePaths(JobDefinitionId jobId, out IList<string> pstFilePaths);

    bool GetRetrievalRequestResults(JobDefinitionId jobId, out IEnumerable<WranglerFile> files, out string statusText);

    JobDefinitionId RequestRetrieveSources(RetrieveSourcesConfiguration retrieveConfig);
}
