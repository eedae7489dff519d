using System;
using VELMELIA.Logging;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.EdaData;

namespace IXVARO.Eda.Processes
{
	/// <summary>
	///     Used for processing jobs
	/// </summary>
	public abstract class JobProcess : ProcessBase
	{
		/// <summary>
		///     Base Process
		/// </summary>
		/// <param name="edaCase">The EDA case this process will run on</param>
		/// <param name="config">Configuration information for this process</param>
		protected JobProcess(IEdaCase edaCase, ProcessConfig config)
			: base(edaCase, config)
		{
		}

		/// <summary>
		///     Gets the jobs repository.
		/// </summary>
		/// <value> The jobs repository. </value>
		protected IJobsModel JobRepo { get; private set; }

		#region Overrides of ProcessBase

		/// <summary>
		///     Contains a single iteration of a process
		/// </summary>
		protected override void ExecuteProcess()
		{
			JobRepo = EdaCase.JobsModel;

			// A null job means another agent claimed it first; the check sits inside the try, so
			// the catch blocks never see a null job.
			var nextJob = JobRepo.GetJob(Activity, ProcessAgent);

			try
			{
				if (nextJob == null)
				{
					Log.Info("Job appears to have been claimed by another server.  Skipping job.");
					return;
				}

				// Strictly greater, so with a limit of 3 a job still runs on its fourth claim and
				// is aborted on the fifth.
				if (nextJob.Attempts > EdaCase.Properties.MaxAgentAttempts)
				{
					Log.Error("Number of attempts has been exceeded while performing job '" +
					          nextJob.Type.ToString() + "', the job has been removed from the queue.");
					JobRepo.JobAborted(nextJob);
					return; // no point going any further
				}

				ExecuteJobProcess(nextJob);

				// Cancel is checked before staleness, so a cancelled job is marked incomplete
				// rather than re-run.
				if (Cancelled)
				{
					Log.Info(Activity + " process cancelled");
					JobRepo.JobIncomplete(nextJob);
				}
				else if (JobRepo.IsJobOutdated(nextJob))
				{
					Log.Error(
						"Job completed successfully, but data has changed while the job was being executed.  Job will be re-queued");
					JobRepo.JobNeedsToBeReRun(nextJob);
				}
				else
				{
					Log.Info(Activity + " process complete");
					JobRepo.JobCompleted(nextJob);
				}
			}
			catch (AbortJobException ex)
			{
				// AbortJobException removes the job for good, while any other exception only
				// records an error.
				OnProcessingExceptionOccurred(ex);
				Log.Critical("Job aborted (job will be removed from the queue): " + ex.Message);
				JobRepo.JobAborted(nextJob);
			}
			catch (Exception ex)
			{
				OnProcessingExceptionOccurred(ex);
				var msg = $"An error occurred while performing job '{nextJob.Type.ToString()}', number of attempts so far: {nextJob.Attempts.ToString()}, {ex.ToLogMessage()}";
				Log.Critical(msg);
				JobRepo.JobErrored(nextJob, msg);
			}
		}

		#endregion

		/// <summary>
		///     Processes the proc it job during process
		/// </summary>
		/// <param name="job"> . </param>
		public abstract void ExecuteJobProcess(Job job);
	}
}
