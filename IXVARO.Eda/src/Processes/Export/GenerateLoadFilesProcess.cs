/*
 * Worker for GenerateLoadFiles jobs: it claims one job and runs the load-file processor on a
 * background task for the export id held in the job's parameter. It marks the job completed on
 * success or aborted on any failure.
 */
using System.Threading.Tasks;
using VELMELIA.Logging;
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Processes.Export
{
    public class GenerateLoadFilesProcess : ProcessBase
    {
        public GenerateLoadFilesProcess(IEdaCase edaCase, ProcessConfig config) : base(edaCase, config)
        {
        }

        protected override EdaData.Activities Activity
        {
            get { return EdaData.Activities.GenerateLoadFiles; }
        }

        protected override void ExecuteProcess()
        {
            var jobsModel = EdaCase.JobsModel;
            var job = jobsModel.GetJob(EdaData.Activities.GenerateLoadFiles, ProcessAgent);

            if (job == null)
            {
                Log.Warning("No job was found, process will now exit.");
                return;
            }

            try
            {
                var processor = GetAgentProcessor<GenerateLoadFilesProcessor>(job.ProcSessId);
                processor.ExportId = job.Parameter;
                var routine = Task.Factory.StartNew(() => processor.Execute());

                // Polls every 500 ms so UpdateProcess keeps being called while the processor runs.
                while (!routine.Wait(500))
                {
                    UpdateProcess(false, false);
                }

                if (routine.IsFaulted)
                {
                    throw routine.Exception.Flatten();
                }
                jobsModel.JobCompleted(job);
            }
            catch
            {
                // Any exception ends here, including a rethrown task fault; the job is aborted and
                // the exception is neither rethrown nor logged.
                jobsModel.JobAborted(job);
            }
        }
    }
}
