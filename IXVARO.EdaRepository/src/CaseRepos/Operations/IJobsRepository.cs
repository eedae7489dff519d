/*
 * Declares a job queue in which each job carries an Activities value, an int parameter, an
 * optional config string and a processing session id. GetJob hands a job to an agent, and
 * ResetJobs and CancelJobs act on job ids with an error message. ValidateQueue takes running agent
 * names with an optional activity.
 */
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Filtering;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    public interface IJobsRepository
    {
        int AddJob(Activities activity, int parameter, string config, int procSessId = 0);
        bool AnyAvailable(Activities activity, string config = null);
        bool AnyJobsInQueue();
        void CancelJobs(IEnumerable<int> jobIds, string errorMessage);
        int DeleteJob(int id);
        ICollection<Job> GetAllExportRelatedJobs(int exportId);
        Job GetJob(Activities activity, string agentUid, string config = null);
        int GetJobId(Activities activity, int parameter);
        ICollection<Job> GetJobs();
        ICollection<Job> GetJobs(Activities activity);

        /// <summary>
        /// The Obsolete attribute makes every use a warning; this member and UpdateJobParameter
        /// share JobParameterEntity with QueryJobParameter.
        /// </summary>
        [System.Obsolete("This solely used for TAR review processing")]
        int InsertJobParameter(JobParameterEntity jobParameterObj);

        bool IsJobOutdated(Job job);

        JobParameterEntity QueryJobParameter(int jobParamId);
        int ResetAttempts(int id);
        void ResetJobs(IEnumerable<int> jobIds, string errorMessage);

        [System.Obsolete("This solely used for TAR review processing")]
        void UpdateJobParameter(JobParameterEntity jobParameterObj);
        int ValidateQueue(ICollection<string> runningAgents, Activities? activity = null);
    }
}
