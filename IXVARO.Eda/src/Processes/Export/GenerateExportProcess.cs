using System;
using VELMELIA.Logging;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Operations;

namespace IXVARO.Eda.Processes.Export
{
    /// <summary>
    /// Worker for GenerateExport jobs: takes one queued job, runs the export processor for it,
    /// and always closes the job as completed or cancelled.
    /// </summary>
    public class GenerateExportProcess : ProcessBase
    {
        public GenerateExportProcess(IEdaCase edaCase, ProcessConfig config) : base(edaCase, config)
        {
        }

        protected override EdaData.Activities Activity
        {
            get { return EdaData.Activities.GenerateExport; }
        }

        protected override void ExecuteProcess()
        {
            IJobsModel jobModel = EdaCase.JobsModel;

            var job = jobModel.GetJob(EdaData.Activities.GenerateExport, ProcessAgent);
            // Start the job (if we're waiting for one)
            if (job == null)
            {
                Log.Warning($"Could not find any jobs to work on. The process will now exit. Jobs may have been picked up by another agent.");
                return;
            }

            int exportId = job.Parameter;

            //Check for a co-job that is executing the corresponding AsyncGenerateExport.
            //For a catch block below to delete job if not able to finish.
            int coJobId = jobModel.GetJobId(EdaData.Activities.AsyncGenerateExport, parameter: exportId);
            if(coJobId != 0)
            {
                Log.Info($"An accompanying export job was detected at id: { coJobId }");
            }

            try
            {
                // The job's processing session id is passed on so the processor can tag that
                // session's items before building the set.
                var export = GetAgentProcessor<GenerateExportProcessor>(job.ProcSessId);
                export.ExportId = exportId;

                export.Execute();
                
                if (export.ExportWasCancelled)
                {
                    Cancelled = true;
                }
                
                return;

            }
            catch (Exception)
            {
                // If generation throws, the accompanying AsyncGenerateExport job is removed so it
                // cannot run against a failed export; the exception is swallowed here.
                if (coJobId != 0)
                {
                    jobModel.DeleteJob(coJobId);
                    Log.Info($"Accompanying export job (id: {coJobId}) was removed from the queue");
                }
                return;
            }
            finally
            {// Cannot just use IsCancelled() because we're waiting in-line and not once per ExecuteProcess()
                // Cancelled is only set from the processor's result, so an exception without
                // cancellation still ends in JobCompleted.
                if (Cancelled)
                {
                    jobModel.JobCancelled(job);
                    // We want to remove the cancelled job right away 
                    // in order for new one to be processed faster and not to complete this one as interrupted
                    // since the process will be killed soon - no more having a job locked to quctive agent
                    Log.Info($"Export generation job (id: {job.ID}) has been canceled.");
                }
                else
                {
                    jobModel.JobCompleted(job);
                    Log.Info($"Export generation job (id: {job.ID}) has been removed from the queue.");
                }
            }
        }
    }
}
