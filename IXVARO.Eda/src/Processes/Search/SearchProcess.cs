/*
 * Runs the Search activity for a single job taken from the case's job queue. The work goes to a
 * SearchProcessor bound to that job's processing session, and the job's outcome is recorded as
 * cancelled, completed or incomplete.
 */
using System;
using VELMELIA.Logging;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels;
using IXVARO.Eda.Models.CaseModels.Operations;
using Activities = IXVARO.EdaData.Activities;

namespace IXVARO.Eda.Processes.Search
{
    public class SearchProcess : ProcessBase
    {
        public SearchProcess(IEdaCase edaCase, ProcessConfig config)
            : base(edaCase, config)
        {
        }

        protected override Activities Activity => Activities.Search;

        protected override void ExecuteProcess()
        {
            IJobsModel jobsModel = EdaCase.JobsModel;
            var job = jobsModel.GetJob(Activity, ProcessAgent);
            // A null job means no Search job was available to this agent, so the process exits
            // without error.
            if (job == null)
            {
                Log.Warning("Could not find any jobs to work on. The process will now exit. Jobs may have been picked up by another agent.");
                return;
            }

            try
            {
                var processor = GetAgentProcessor<SearchProcessor>(job.ProcSessId);
                processor.ProcessingSessionId = job.ProcSessId;
                processor.Execute();
                if (Cancelled)
                {
                    jobsModel.JobCancelled(job);
                }
                else
                {
                    jobsModel.JobCompleted(job);
                }
            }
            catch (Exception ex)
            {
                // The job is marked incomplete before the exception is wrapped and rethrown, so
                // its state is recorded even though the process aborts.
                jobsModel.JobIncomplete(job);
                Log.Error("A really bad error occurred during search " + ex.ToLogMessage());
                throw new EdaProcessAbortException("A really bad error occurred during search.", ex);
            }
        }
    }
}
