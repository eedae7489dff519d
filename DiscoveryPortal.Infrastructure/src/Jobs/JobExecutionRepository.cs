/*
 * Keeps per-document job errors in a store that DataStoreFactory creates for each job definition,
 * all under the "errors" collection. Each error is written under a key built from its Identifier
 * and read back as a plain value. Deletion matches the requested identifiers against the stored
 * values. JobFileErrorKey keeps writes on the same collection name that reads and deletes query.
 */
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Infrastructure.Factory;
using DiscoveryPortal.Infrastructure.Store;
using DiscoveryPortal.Jobs;
using VELMELIA.Communicator;
using VELMELIA.Logging;

namespace DiscoveryPortal.Infrastructure.Jobs;

[Service<IJobExecutionRepository>]
internal sealed class JobExecutionRepository : IJobExecutionRepository
{
    private readonly DataStoreFactory dataStoreFactory;

    public JobExecutionRepository(DataStoreFactory dataStoreFactory)
    {
        this.dataStoreFactory = dataStoreFactory;
    }

    public void DeleteErrorsByIdentifier(JobDefinitionId jobDefinitionId, params string[] identifiers)
    {
        // With no identifiers there is nothing to match, so the job store is never created.
        if (!identifiers.Any())
        {
            return;
        }

        var store = dataStoreFactory.CreateJobStore(jobDefinitionId);

        // Matching uses each stored error's Identifier value, and deletion then uses the store key
        // of each matching pair. The list is built first, so the deletes run only after the query
        // has finished reading the collection.
        var errorsToDelete = store.GetCollection<JobDocumentError>(JobFileErrorKey.CollectionName)
                                  .Where(kvp => identifiers.Contains(kvp.Value.Identifier))
                                  .ToList();

        // The count and identifiers logged are the ones actually found, which can be fewer than
        // were requested.
        Log.Info($"Deleting {errorsToDelete.Count} errors for job {jobDefinitionId}, " +
                 $"identifiers: {string.Join(",", errorsToDelete.Select(e => e.Value.Identifier))}");
        foreach (var error in errorsToDelete)
        {
            store.Delete(error.Key);
        }
    }

    public IReadOnlyCollection<JobDocumentError> GetErrors<TIdentifier>(JobDefinitionId jobDefinitionId)
        where TIdentifier : IDocumentIdentifier
    {
        var collection = dataStoreFactory.CreateJobStore(jobDefinitionId)
                                         .GetCollection<JobDocumentError>(JobFileErrorKey.CollectionName);

        return collection.Select(j => j.Value).ToList();
    }

    public IReadOnlyCollection<JobDocumentError> GetErrors(JobDefinitionId jobDefinitionId)
    {
        var collection = dataStoreFactory.CreateJobStore(jobDefinitionId)
                                         .GetCollection<JobDocumentError>(JobFileErrorKey.CollectionName);

        // Only the values are returned and the store keys are dropped. The list is a snapshot
        // taken when the method is called.
        return collection.Select(j => j.Value).ToList();
    }

    public void LogDocumentError(JobDefinitionId jobDefinitionId, IEnumerable<JobDocumentError> errors)
    {
        foreach (var error in errors)
        {
            // The key comes from the error's Identifier, which is what DeleteErrorsByIdentifier
            // later matches on. An empty sequence writes nothing.
            var record = new JobFileErrorKey(error.Identifier);
            this.dataStoreFactory.CreateJobStore(jobDefinitionId).Store(record, error);
        }
    }

    private class JobFileErrorKey : IDataStoreKey
    {
        /// <summary>
        /// Writes, reads and deletes all use this name, so they address the same collection.
        /// </summary>
        public const string CollectionName = "errors";

        public JobFileErrorKey(string identifier)
        {
            this.Key = identifier.ToString();
        }

        public string Collection => CollectionName;
        public string Key { get; }
    }
}
