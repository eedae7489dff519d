/*
 * Runs the finalize step of an EDL compatibility job on this machine. It claims a job for this
 * activity, agent and machine from the case's jobs model and runs a
 * FinalizeEDLCompatibilityProcessor for the job's processing session. It then marks the job
 * completed, or aborted if the processor throws.
 */
using System;
using VELMELIA.Logging;

namespace IXVARO.Eda.Processes.EDLCompatibility
{
    public class FinalizeEDLCompatibilityProcess : ProcessBase
    {
        public FinalizeEDLCompatibilityProcess(Models.IEdaCase edaCase, ProcessConfig config) : base(edaCase, config)
        {
        }

        protected override EdaData.Activities Activity
        {
            get { return EdaData.Activities.FinalizeEDLCompatibility; }
        }
        
        /// <summary>
        /// Processes any EmailStores and removes them from the mail profile.
        /// </summary>
        protected override void ExecuteProcess()
        {
            var jobsModel = EdaCase.JobsModel;
            var job = jobsModel.GetJob(Activity, ProcessAgent, Environment.MachineName);
            
            // A null job means nothing is queued for this activity, agent and machine, so the
            // process exits without changing any job state.
            if (job == null)
            {
                Log.Info("Could not find any work to do. The process will now exit. Work may have been picked up by another agent.");
                return;
            }

            try
            {
                var processor = GetAgentProcessor<FinalizeEDLCompatibilityProcessor>(job.ProcSessId, true);
                processor.Execute();
                // Reached only when Execute returns normally; Execute logs and rethrows its own
                // failures, which land in the catch below and abort the job.
                jobsModel.JobCompleted(job);
                Log.Info("Finalize EDLCompatibility completed.");
            }
            catch (Exception ex)
            {
                Log.Error($"Finalize EDLCompatibility failed. {ex.ToLogMessage()}");
                jobsModel.JobAborted(job);
            }
        }
    }
}
