namespace DiscoveryPortal.Domain.Jobs;

public interface IJobRepository
{
    /// <summary>
    /// Attempts to create the job record within the underlying data store.
    /// </summary>
    /// <param name="jobRecord">The job record to use.</param>
    /// <returns>The job record, which includes the ID.</returns>
    JobDefinition CreateJob(JobDefinition jobRecord);

    /// <summary>
    /// Attempts to delete the specified job record.
    /// </summary>
    /// <exception cref="NotSupportedException">The job record is still in use.</exception>
    /// <param name="jobId">The job definition ID associated with the job record to be deleted.</param>
    void DeleteJob(JobDefinitionId jobId);

    /// <summary>
    /// Returns all job records in the underlying data store.
    /// </summary>
    /// <returns>Collection of job records.</returns>
    IReadOnlyCollection<JobDefinition> GetAllJobs();

    /// <summary>
    /// Retrieves the job record for the given job definition ID.
    /// </summary>
    /// <param name="jobDefinitionId">The job definition ID of the job record to retrieve.</param>
    /// <returns>The matching job record.</returns>
    JobDefinition GetJob(JobDefinitionId jobDefinitionId);

    /// <summary>
    /// Reads back a configuration stored by SaveConfiguration, typed by the caller.
    /// </summary>
    T GetConfiguration<T>(JobDefinitionId jobDefinitionId) where T : JobConfiguration;

    /// <summary>
    /// Attempts to update the underlying job record.
    /// </summary>
    /// <param name="jobRecord">The job record with updated details.</param>
    void UpdateJob(JobDefinition jobRecord);

    /// <summary>
    /// Stores a job's configuration against its ID so that GetConfiguration can read it later.
    /// </summary>
    void SaveConfiguration<T>(JobDefinitionId jobDefinitionId, T configuration) where T : JobConfiguration;
}
