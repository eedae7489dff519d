using VELMELIA.Logging;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.EdaData;
using System;

namespace IXVARO.Eda.Processes
{
	/// <summary>
	///     Used for processing jobs
	/// </summary>
	public abstract class JobProcessIterator : ProcessBase
	{
		/// <summary>
		///		Base Process
		/// </summary>
		/// <param name="edaCase">The EDA case this process will run on</param>
		/// <param name="config">Configuration information for this process</param>
		protected JobProcessIterator(IEdaCase edaCase, ProcessConfig config)
			: base(edaCase, config)
		{
		}

		/// <summary>
		///     Gets the jobs repository.
		/// </summary>
		/// <value> The jobs repository. </value>
		protected IJobsModel JobRepo { get; private set; }

		/// <summary>
		///     Processes the proc it job during process
		/// </summary>
		/// <param name="job"> . </param>
		protected abstract void ProcessJob(Job job);

		#region Overrides of ProcessBase

		/// <summary>
		///     Performs additional processing, e.g., to an entire data  set instead of processing
		///     each row individually
		/// </summary>
		protected virtual void PostProcess()
		{
		}

		/// <summary>
		///     Performs pre-job-processing actions; returns true if processing should continue,
		///     otherwise false
		/// </summary>
		/// <returns></returns>
		protected virtual bool PreProcess()
		{
			return true;
		}

		/// <summary>
		///     Contains a single iteration of a process
		/// </summary>
		protected override void ExecuteProcess()
		{
			// Jobs are claimed one after another until the queue is empty; PostProcess then runs
			// once for the whole batch.
			JobRepo = EdaCase.JobsModel;

			var nextJob = JobRepo.GetJob(Activity, ProcessAgent);

			if (nextJob == null)
			{
				Log.Info("Job appears to have been claimed by another server.  Skipping job.");
				return;
			}

			// If PreProcess declines, the job just claimed is closed only when the cause was a
			// cancel; otherwise it stays claimed.
			if (!PreProcess())
			{
				if (Cancelled)
				{
					Log.Info($"{Activity.ToString()} process cancelled");
					JobRepo.JobCancelled(nextJob);
				}
				return;
			}

			while (nextJob != null)
			{
				try
				{
					UpdateProcess();

					// Cancel ends the loop without PostProcess running.
					if (Cancelled)
					{
						Log.Info($"{Activity.ToString()} process cancelled");
						JobRepo.JobCancelled(nextJob);
						break;
					}

					// Strictly greater, so a job runs while its attempts are at most
					// MaxAgentAttempts.
					if (nextJob.Attempts > EdaCase.Properties.MaxAgentAttempts)
					{
						Log.Error($"Number of attempts has been exceeded while performing job Id: {nextJob.ID.ToString()}," +
						          $" Parameter: {nextJob.Parameter.ToString()}, Config: {nextJob.Config}. The job has been removed from the queue.");
						JobRepo.JobAborted(nextJob);
					}
					else
					{
						Log.Info($"Processing job Id: {nextJob.ID.ToString()}, Parameter: {nextJob.Parameter.ToString()}, Config: {nextJob.Config}");
						ProcessJob(nextJob);

						JobRepo.JobCompleted(nextJob);
					}
				}
				catch (AbortJobException ex)
				{
					OnProcessingExceptionOccurred(ex);
					Log.Error("Job aborted (job will be removed from the queue): " + ex.Message);
					JobRepo.JobAborted(nextJob);
				}
				catch (Exception ex)
				{
					OnProcessingExceptionOccurred(ex);

					var msg = $"An error occurred while performing job Id: {nextJob.ID.ToString()}, number of attempts so far: {nextJob.Attempts.ToString()}, {ex.ToLogMessage()}";
					Log.Error(msg);
					JobRepo.JobErrored(nextJob, msg);
				}

				// Claimed after every outcome, errors included, so one failing job does not stop
				// the batch.
				nextJob = JobRepo.GetJob(Activity, ProcessAgent);
			}

			PostProcess();
		}

		#endregion
	}
}
