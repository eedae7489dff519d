using VELMELIA.Logging;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.EdaData;

namespace IXVARO.Eda.Processes.Export
{
	/// <summary>
	/// Export Process which handles transactional information required to send fields to PriviDor provider.
	/// </summary>
	public class PreparePriviDorPopulationProcess : ProcessBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PreparePriviDorPopulationProcess"/> class.
		/// </summary>
		/// <param name="edaCase">The case for which this process applies, <see cref="IEdaCase"/> </param>
		/// <param name="config">The configuration for this process instance <see cref="ProcessConfig"/></param>
		public PreparePriviDorPopulationProcess(IEdaCase edaCase, ProcessConfig config)
			: base(edaCase, config)
		{
		}

		protected override Activities Activity => Activities.PreparePriviDorPopulation;

		protected override void ExecuteProcess()
		{
			IJobsModel jobsModel = this.EdaCase.JobsModel;
			Job job = jobsModel.GetJob(this.Activity, this.ProcessAgent);

			// Another agent may already have taken the job, so a missing job is a normal exit, not
			// an error.
			if (job == null)
			{
				Log.Warning("Could not find any jobs to work on. The process will now exit. Jobs may have been picked up by another agent.");
				return;
			}

			var processor = this.GetAgentProcessor<PreparePriviDorPopulationProcessor>(job.ProcSessId);

			// The job parameter carries the export id, so the processor never falls back to
			// picking the first pending export.
			processor.ExportId = job.Parameter;
			processor.ProcessingSessionId = job.ProcSessId;
			processor.Execute();

			// The job is marked completed after Execute returns, even when the export was
			// cancelled or failed inside the processor.
			jobsModel.JobCompleted(job);
			Log.Info($"Job [{job.ID}] completed successfully.");
		}
	}
}
