/*
 * Claims FinalizeAnalysis jobs one at a time and, for each processing session, queues the
 * follow-up maintenance jobs and runs the finalize processor. The loop keeps pulling jobs for this
 * agent until GetJob returns null. A job is marked completed on success or aborted when anything
 * throws, and the loop then moves on to the next job.
 */
using System;
using IXVARO.EdaData;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.EdaCommon;
using VELMELIA.Logging;


namespace IXVARO.Eda.Processes.Analysis
{
    /// <summary>
    /// Process that runs all Eda agents that need to execute once analysis is complete.
    /// </summary>
    public class FinalizeAnalysisProcess : ProcessBase
    {
        public FinalizeAnalysisProcess(IEdaCase edaCase, ProcessConfig config)
            : base(edaCase, config)
        {
        }

        protected override Activities Activity => Activities.FinalizeAnalysis;

        protected override void ExecuteProcess()
        {
            var jobsModel = EdaCase.JobsModel;
            if (!jobsModel.AnyAvailable(Activities.FinalizeAnalysis))
            {
                Log.Info("There are no jobs to process");
                return;
            }

            var processor = this.GetAgentProcessor<FinalizeAnalysisProcessor>();
            EdaData.Job workJob;
            // doMaintenance forces the work for the first job even if the processor's session id
            // already matches it; after that, the work runs only when the session differs from the
            // previous job's. Example: jobs for sessions 5, 5, 7 run the processor for 5, complete
            // the second 5 without any work, then run for 7.
            var doMaintenance = true;
            while ((workJob = jobsModel.GetJob(Activities.FinalizeAnalysis, Config.AgentUid)) != null)
            {
                try
                {
                    if (doMaintenance || processor.ProcessingSessionId != workJob.ProcSessId)
                    {
                        doMaintenance = false;
                        processor.ProcessingSessionId = workJob.ProcSessId;
                        jobsModel.AddJob(Activities.RefreshIndexes, procSessId: workJob.ProcSessId);
                        jobsModel.AddJob(Activities.IndexStats, procSessId: workJob.ProcSessId);
                        jobsModel.AddJob(Activities.IndexReports, procSessId: workJob.ProcSessId);
                        jobsModel.AddJob(Activities.UpdateDbStats, procSessId: workJob.ProcSessId);
                        jobsModel.AddJob(Activities.PopulateEdrm, procSessId: workJob.ProcSessId);
                        jobsModel.AddJob(Activities.PublishOrgHierarchy, procSessId: workJob.ProcSessId);
                        jobsModel.AddJob(Activities.PublishComms, procSessId: workJob.ProcSessId);
                        processor.Execute();
                    }
                    jobsModel.JobCompleted(workJob);
                }
                catch (Exception ex)
                {
                    Log.Error("Exception thrown: {0}", ex.ToLogMessage(20));
                    jobsModel.JobAborted(workJob);
                }
            }
        }
    }
}
