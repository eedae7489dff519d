/*
 * Runs one export-finalization job: it takes a FinalizeExport job for this agent from the case's
 * jobs model, passes the job's parameter as the export id to a FinalizeExportProcessor bound to
 * the job's processing session, and then marks the job completed or errored.
 */
using System;
using VELMELIA.Logging;
using IXVARO.Eda.Models;
using IXVARO.EdaData;

namespace IXVARO.Eda.Processes.Export
{
    public class FinalizeExportProcess : ProcessBase
    {
        public FinalizeExportProcess(IEdaCase edaCase, ProcessConfig config)
            : base(edaCase, config)
        {
        }

        protected override Activities Activity => Activities.FinalizeExport;

        protected override void ExecuteProcess()
        {
            var jobsModel = EdaCase.JobsModel;
            Job job = jobsModel.GetJob(Activity, ProcessAgent);

            // No job handed out means there is nothing to do, so the process returns quietly.
            if (job == null)
            {
                Log.Warning("Could not find any jobs to work on. The process will now exit. Jobs may have been picked up by another agent.");
                return;
            }

            try
            {
                var exportProcessor = GetAgentProcessor<FinalizeExportProcessor>(job.ProcSessId);
                exportProcessor.ExportId = job.Parameter;
                exportProcessor.Execute();
            
                jobsModel.JobCompleted(job);
                Log.Info($"Export finalization job (id: {job.ID}) completed.");
            }
            catch (Exception ex)
            {
                Log.Info($"Finalizing export failed. {ex.ToLogMessage()}");
                jobsModel.JobErrored(job, ex.Message);
            }
        }
    }
}
