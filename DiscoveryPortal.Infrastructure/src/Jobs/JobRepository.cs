/*
 * Persists job definitions in the machine-wide data store, in the "jobs" collection keyed by job
 * id. Each job's configuration is kept in a separate per-job store obtained from DataStoreFactory.
 * CreateJob and UpdateJob both write the whole record under the same key, while DeleteJob only
 * marks the record archived. SaveConfiguration writes the job id into the per-job store next to
 * the configuration, and GetConfiguration later reads that configuration back by type.
 */
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Infrastructure.Factory;
using DiscoveryPortal.Infrastructure.Store;
using VELMELIA.Logging;

namespace DiscoveryPortal.Infrastructure.Jobs;

[Service<IJobRepository>]
internal sealed class JobRepository : IJobRepository
{
    private readonly IDataStore dataStore;
    private readonly DataStoreFactory dataStoreFactory;
    /// <summary>
    /// The same key is used in every job's store. Jobs stay apart only because each job has its own
    /// store.
    /// </summary>
    private readonly IDataStoreKey configurationKey = GenericKey.WithKey("configuration");

    public JobRepository(IMachineDataStore dataStore, DataStoreFactory dataStoreFactory)
    {
        this.dataStore = dataStore;
        this.dataStoreFactory = dataStoreFactory;
    }

    public JobDefinition CreateJob(JobDefinition job)
    {
        var dataStoreKey = new JobDataKey(job.Id);
        this.dataStore.Store(dataStoreKey, job);
        Log.Info($"Created job {job.Id}, record: {job}");

        // The with expression returns a new record instance with equal values, not the argument
        // itself.
        return job with { };
    }

    public void DeleteJob(JobDefinitionId jobId)
    {
        Log.Info($"Deleting job {jobId}");
        var dataStoreKey = new JobDataKey(jobId);
        // This is a soft delete: the record stays in the jobs collection with Archived set, and
        // GetAllJobs does not filter it out.
        this.dataStore.Update<JobDefinition>(dataStoreKey, def => def with { Archived = true });
    }

    public IReadOnlyCollection<JobDefinition> GetAllJobs()
    {
        return this.dataStore.GetCollection<JobDefinition>(JobDataKey.JobCollectionKey)
                             .Select(j => j.Value).ToList();
    }

    public T GetConfiguration<T>(JobDefinitionId jobDefinitionId) where T : JobConfiguration
    {
        var jobStore = dataStoreFactory.CreateJobStore(jobDefinitionId);
        return jobStore.Read<T>(configurationKey) ?? default!;
    }

    public JobDefinition GetJob(JobDefinitionId jobDefinitionId)
    {
        var key = new JobDataKey(jobDefinitionId);
        return dataStore.Read<JobDefinition>(key);
    }

    public void SaveConfiguration<T>(JobDefinitionId jobDefinitionId, T configuration) where T : JobConfiguration
    {
        var store = this.dataStoreFactory.CreateJobStore(jobDefinitionId);
        // The id record is written before the configuration, so the per-job store holds the id of
        // the job it belongs to.
        WriteJobId(jobDefinitionId, store);
        store.Store(configurationKey, configuration);
    }

    public void UpdateJob(JobDefinition jobRecord)
    {
        var dataStoreKey = new JobDataKey(jobRecord.Id);
        // This uses the same key as CreateJob and writes the full record passed in, with no merge
        // against the stored one.
        this.dataStore.Store(dataStoreKey, jobRecord);

        Log.Trace($"Updated job, new record: {jobRecord}");
    }

    private void WriteJobId(JobDefinitionId jobDefinitionId, IDataStore dataStore)
    {
        dataStore.Store(GenericKey.WithKey("jobDefinitionId"), ValueRecord.String(jobDefinitionId.ToString()));
    }

    private class JobDataKey : IDataStoreKey
    {
        public const string JobCollectionKey = "jobs";
        private readonly JobDefinitionId jobDefinitionId;

        public JobDataKey(JobDefinitionId jobDefinitionId)
        {
            this.jobDefinitionId = jobDefinitionId;
        }

        public string Collection => JobCollectionKey;
        /// <summary>
        /// The id's string form is the key, so CreateJob, GetJob, UpdateJob and DeleteJob all
        /// address a single entry per job.
        /// </summary>
        public string Key => this.jobDefinitionId.ToString();
    }
}
