/*
 * Claims one PrepareIxvaroPopulation job for this agent and runs a
 * PrepareIxvaroPopulationProcessor with the job's parameter as the export ID. The processor is
 * bound to the job's processing session. The job is then marked completed. The processor's Execute
 * logs and returns on a missing or failed export, so the job is completed in those cases too.
 */
using VELMELIA.Logging;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Eda.Processes.Export.IxvaroDirect;
using IXVARO.Eda.Util;
using IXVARO.EdaData;

namespace IXVARO.Eda.Processes.Export
{
    /// <summary>
    /// Worker process that claims one PrepareIxvaroPopulation job and runs the IXVARO preparation for the
    /// export it names.
    /// </summary>
    public class PrepareIxvaroPopulationProcess : ProcessBase
    {
        public PrepareIxvaroPopulationProcess(IEdaCase edaCase, ProcessConfig config)
            : base(edaCase, config)
        {
        }

        protected override Activities Activity => Activities.PrepareIxvaroPopulation;

        protected override void ExecuteProcess()
        {
            IJobsModel jobsModel = EdaCase.JobsModel;
            // Null when no job is available, for example when another agent has already claimed
            // it.
            Job job = jobsModel.GetJob(this.Activity, this.ProcessAgent);
            if (job == null)
                Log.Warning("Could not find any jobs to work on. The process will now exit. Jobs may have been picked up by another agent.");
            else
            {
                PrepareIxvaroPopulationProcessor agentProcessor = this.GetAgentProcessor<PrepareIxvaroPopulationProcessor>(job.ProcSessId);
                agentProcessor.ExportId = job.Parameter;
                // The factory must be set before Execute, because PerformExternalInitialization
                // uses it to build the IXVARO writer config.
                agentProcessor.IxvaroDocumentWriterFactory = new IxvaroDocumentWriterFactory();
                agentProcessor.Execute();

                jobsModel.JobCompleted(job);
                Log.Info($"Job [{job.ID}] completed successfully.");
            }
            
        }
    }
}
