/*
 * Agent process for the FinalJobSessionInit activity. It drains that activity's job queue with one
 * reused FinalizeProcessingProcessor, finalizes each processing session once, and marks every job
 * completed or aborted.
 */
using System;
using VELMELIA.Logging;
using IXVARO.EdaData;

namespace IXVARO.Eda.Processes.SessionProcessing
{
    public class FinalizeProcessingProcess : ProcessBase
    {
        public FinalizeProcessingProcess(Models.IEdaCase edaCase, ProcessConfig config)
            : base(edaCase, config)
        {
        }

        public FinalizeProcessingProcess(Models.IEdaCase edaCase, ProcessConfig config, bool logCommonStartupInfo)
            : base(edaCase, config, logCommonStartupInfo)
        {
        }

        protected override Activities Activity => Activities.FinalJobSessionInit;

        protected override void ExecuteProcess()
        {
            var jobsModel = EdaCase.JobsModel;

            if (!jobsModel.AnyAvailable(Activities.FinalJobSessionInit))
            {
                Log.Info("There are no jobs to process.");
                return;
            }
            
            var processor = GetAgentProcessor<FinalizeProcessingProcessor>();
            
            Job currentJob;
            var firstPass = true;

            // GetJob is called with the agent uid until it returns null. The processor is built
            // once before the loop, so its ActivityFamily carries over to a job whose Config does
            // not parse.
            while ((currentJob = jobsModel.GetJob(Activities.FinalJobSessionInit, Config.AgentUid)) != null)
            {
                try
                {
                    ActivityFamily activityFamily;
                    if (Enum.TryParse(currentJob.Config, out activityFamily))
                    {
                        processor.ActivityFamily = activityFamily;
                    }

                    // The processor runs only when the session id differs from the previous job's.
                    // For example, jobs for sessions 7, 7 and 9 execute it for 7 and 9, while the
                    // second job for 7 is only marked complete.
                    if (firstPass || processor.ProcessingSessionId != currentJob.ProcSessId)
                    {
                        firstPass = false;

                        processor.ProcessingSessionId = currentJob.ProcSessId;
                        processor.Execute();
                    }

                    jobsModel.JobCompleted(currentJob);
                }
                catch (Exception ex)
                {
                    Log.Error("Exception thrown: {0}", ex.ToLogMessage());
                    jobsModel.JobAborted(currentJob);
                    // Resetting firstPass makes the next job execute even if it belongs to the
                    // same session as the failed one.
                    firstPass = true;

                    // Don't terminate agent
                }
            }
        }
    }
}
