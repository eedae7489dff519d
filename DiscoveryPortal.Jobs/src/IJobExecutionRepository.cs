/*
 * Stores and reads per-document errors recorded under a job definition.
 */
using DiscoveryPortal.Domain.Jobs;

namespace DiscoveryPortal.Jobs;

public interface IJobExecutionRepository
{
    /// <summary>
    /// With params, callers can pass any number of identifiers inline, including none.
    /// </summary>
    void DeleteErrorsByIdentifier(JobDefinitionId jobDefinitionId, params string[] identifiers);

    IReadOnlyCollection<JobDocumentError> GetErrors(JobDefinitionId jobDefinitionId);

    void LogDocumentError(JobDefinitionId jobDefinitionId, IEnumerable<JobDocumentError> error);
}
