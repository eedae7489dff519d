/*
 * Manages one case's job queue through a jobs repository. New jobs are queued only when a
 * shared-properties flag is off and the case's settings allow the activity, and every queued job
 * marks the case as having pending work in the case listings. GetJob hands out the next job for an
 * agent, but an InventoryFilters job first goes through a time-stamp check. That check can release
 * the job, put it back for a later attempt by cancelling it, or drop it by deleting it. Each
 * outcome method maps to one repository action: delete, cancel, or reset with a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IXVARO.Eda.Repositories;
using IXVARO.EdaData;
using IXVARO.EdaData.Management;
using IXVARO.EdaRepository.CaseRepos.Operations;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    sealed class JobsModel : IJobsModel, IJobParameters
    {
        /// <summary>
        /// Supplies the environment flags, case properties and time stamps that decide whether a
        /// job may be queued or handed out.
        /// </summary>
        readonly IEdaCase EdaCase;
        readonly IJobsRepository JobsRepo;

        internal JobsModel(IJobsRepository jobsRepository, IEdaCase edaCase)
        {
            JobsRepo = jobsRepository;
            EdaCase = edaCase;
        }

        #region Methods
        /// <summary>
        /// Returns 0 without touching the repository when queuing is blocked, so a 0 result covers
        /// both blocked cases; otherwise it returns whatever id the repository assigns.
        /// </summary>
        public int AddJob(Activities activity, int parameter = 0, string config = "", int procSessId = 0)
        {
            if(EdaCase.EdaEnvironment.SharedProperties.WFEServiceControlEnabled)
                return 0;

            if (!IsActivityRunnable(activity))
                return 0;

            var jobId = JobsRepo.AddJob(activity, parameter, config, procSessId);
            // Runs only after the repository insert and sets the pending state whatever id came
            // back.
            EdaCase.EdaEnvironment.CaseListings.SetWorkPendingState(EdaCase, true);

            return jobId;
        }

        public bool AnyAvailable(Activities activity, string config = null)
        {
            return JobsRepo.AnyAvailable(activity, config);
        }

        public bool AnyInQueue()
        {
            return JobsRepo.AnyJobsInQueue();
        }

        public int DeleteJob(int id)
        {
            return JobsRepo.DeleteJob(id);
        }

        public ICollection<Job> GetAllExportRelatedJobs(int exportId)
        {
            return JobsRepo.GetAllExportRelatedJobs(exportId);
        }

        /// <summary>
        /// Returns null when the repository has no job, and also when an InventoryFilters job is
        /// deferred or dropped, so null does not always mean the queue is empty.
        /// </summary>
        public Job GetJob(Activities activity, string agentUid, string config = null)
        {
            var job = JobsRepo.GetJob(activity, agentUid, config);
            if (job == null)
                return null;

            // Limit particular jobs by a set of timestamped records about frequency
            if (activity == Activities.InventoryFilters)
            {
                TimeStampRepository tss = EdaCase.TimeStamps;
                var filterStamp = tss.GetTimeStamp(TimeStampRepository.TimeStampKeys.Filters_LastModified);
                var filterResolveStamp = tss.GetTimeStamp(TimeStampRepository.TimeStampKeys.Filters_LastResolved);

                //if inventory changed or new filters, then attempt to check for updates
                if (tss.GetTimeStamp(TimeStampRepository.TimeStampKeys.HACK_Inventory_LastUpdated) > filterResolveStamp || filterStamp > filterResolveStamp || job.ProcSessId > 0)
                {
                    // If not enough time has pass, bail
                    if (!(filterStamp.AddSeconds(5) < DateTime.UtcNow) && !(filterResolveStamp.AddMinutes(5) < DateTime.UtcNow) && job.ProcSessId <= 0)
                    {
                        // Keep this work item in the queue for later (Filters are always changing up to the last few moments leading up to completion)
                        VELMELIA.Logging.Log.Info("Not enough time has passed since the last run. Leaving Job in queue to attempt later.");
                        JobIncomplete(job);
                        return null;
                    }
                }
                else
                {
                    //no changes since last time, skip this job
                    VELMELIA.Logging.Log.Info("The job is not required to be run. Removing it from the queue.");
                    // Nothing changed and no session, so the job is deleted rather than returned.
                    JobCompleted(job);
                    return null;
                }
            }

            return job;
        }

        /// <summary>
        /// Passes the agent's Uid on, so the time-stamp rules above apply here too.
        /// </summary>
        public Job GetJob(Activities activity, EdaAgent edaAgent, string config = null)
        {
            return GetJob(activity, edaAgent.Uid, config);
        }

        public int GetJobId(Activities activity, int parameter)
        {
            return JobsRepo.GetJobId(activity, parameter);
        }

        public ICollection<Job> GetJobs()
        {
            return JobsRepo.GetJobs();
        }

        public ICollection<Job> GetJobs(Activities activity)
        {
            return JobsRepo.GetJobs(activity);
        }

        /// <summary>
        /// This solely used for TAR review processing
        /// </summary>
        [Obsolete("This solely used for TAR review processing")]
        public int InsertJobParameter(IJobParameter jobParameterObj)
        {
            var jobParameter = jobParameterObj.ToEntity();
            return JobsRepo.InsertJobParameter(jobParameter);
        }

        public bool IsJobOutdated(Job job)
        {
            return JobsRepo.IsJobOutdated(job);
        }

        /// <summary>
        /// Aborting and completing both delete the job row, so no record of the outcome is kept.
        /// </summary>
        public void JobAborted(Job job)
        {
            DeleteJob(job.ID);
        }

        public void JobCancelled(Job job)
        {
            JobsRepo.CancelJobs(new[] { job.ID }, "Job canceled");
        }

        public void JobCompleted(Job job)
        {
            DeleteJob(job.ID);
        }

        /// <summary>
        /// Error and rerun both reset the job through ResetJobs and differ only in the message
        /// stored.
        /// </summary>
        public void JobErrored(Job job, string errorMessage)
        {
            JobsRepo.ResetJobs(new[] { job.ID }, errorMessage);
        }

        public void JobIncomplete(Job job)
        {
            JobCancelled(job); //Currently the way you remove a locked item from the queue is to cancel it.
        }

        public void JobNeedsToBeReRun(Job job)
        {
            JobsRepo.ResetJobs(new[] { job.ID }, "Data has changed");
        }

        /// <summary>
        /// This solely used for TAR review processing
        /// </summary>
        [Obsolete("This solely used for TAR review processing")]
        public JobParameter QueryJobParameter(int jobParamId)
        {
            return new JobParameter(JobsRepo.QueryJobParameter(jobParamId));
        }

        /// <summary>
        /// Goes through the same gating as AddJob but throws away the returned id, so callers
        /// cannot tell whether anything was queued.
        /// </summary>
        public void QueueJob(Activities activity, int parameter, string config, int procSessId = 0)
        {
            AddJob(activity, parameter, config,procSessId);
        }

        public int ResetAttempts(int id)
        {
            return JobsRepo.ResetAttempts(id);
        }

        /// <summary>
        /// This solely used for TAR review processing
        /// </summary>
        [Obsolete("This solely used for TAR review processing")]
        public void UpdateJobParameter(IJobParameter jobParameterObj)
        {
            var jobParameter = jobParameterObj.ToEntity();
            JobsRepo.UpdateJobParameter(jobParameter);
        }

        public int ValidateQueue(ICollection<string> runningAgents, Activities? activity = null)
        {
            return JobsRepo.ValidateQueue(runningAgents, activity);
        }

        #endregion Methods

        #region Utilities

        /// <summary>
        /// Decides from case settings whether an activity may be queued; any activity not listed
        /// here is always allowed.
        /// </summary>
        bool IsActivityRunnable(Activities activity)
        {
            switch (activity)
            {
                case Activities.IdentifyFile:
                    // IdentifyFile needs the web component flag set and no turbo import in
                    // progress.
                    return EdaCase.EdaEnvironment.SharedProperties.IsEdaWebInstalled && !EdaCase.Properties.IsTurboImportProcessing;
                    
                case Activities.NistScan:
                    return EdaCase.Properties.NistIdentificationEnabled;

                case Activities.Deduplication:
                    return EdaCase.Properties.DeduplicationEnabled;

                case Activities.NearDuplicateDetection:
                    return EdaCase.Properties.NearDupeEnabled;

                case Activities.Threading:
                    return EdaCase.Properties.EmailThreadingEnabled;

                // Indexing and ITextExtraction share the single IndexingEnabled switch.
                case Activities.Indexing:
                case Activities.ITextExtraction:
                    return EdaCase.Properties.IndexingEnabled;

                default:
                    return true;
            }
        }

        #endregion Utilities
    }
}
