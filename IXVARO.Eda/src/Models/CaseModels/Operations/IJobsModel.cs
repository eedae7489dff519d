/*
 * Declares the job queue contract, extending IJobParameters. Jobs are added or queued per activity
 * with an optional parameter, config string and session id, and fetched for an agent by uid or by
 * EdaAgent. Jobs are then reported as completed, errored, aborted, cancelled, incomplete or
 * needing a re-run.
 */
using System.Collections.Generic;
using IXVARO.Eda.Repositories;
using IXVARO.EdaData;
using IXVARO.EdaData.Management;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    public interface IJobsModel : IJobParameters
    {
        int AddJob(Activities activity, int parameter = 0, string config = "", int procSessId = 0);
        bool AnyAvailable(Activities activity, string config = null);
        bool AnyInQueue();
        int DeleteJob(int id);
        ICollection<Job> GetAllExportRelatedJobs(int exportId);
        Job GetJob(Activities activity, string agentUid, string config = null);
        Job GetJob(Activities activity, EdaAgent edaAgent, string config = null);
        int GetJobId(Activities activity, int parameter);
        ICollection<Job> GetJobs();
        ICollection<Job> GetJobs(Activities activity);
        bool IsJobOutdated(Job job);
        void JobAborted(Job job);
        void JobCancelled(Job job);
        void JobCompleted(Job job);
        void JobErrored(Job job, string errorMessage);
        void JobIncomplete(Job job);
        void JobNeedsToBeReRun(Job job);
        void QueueJob(Activities activity, int parameter, string config = "", int procSessId = 0);
        int ResetAttempts(int id);
        /// <summary>
        /// activity is nullable and defaults to null when omitted.
        /// </summary>
        int ValidateQueue(ICollection<string> runningAgents, Activities? activity = null);
    }
}
