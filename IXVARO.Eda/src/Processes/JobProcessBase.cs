using System;
using System.Data.SqlClient;
using VELMELIA.Logging;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.EdaData;

namespace IXVARO.Eda.Processes
{
	/// <summary>
	///     Used for processing jobs
	/// </summary>
	public abstract class JobProcessBase : ProcessBase
	{
		/// <summary>
		///     Base Process
		/// </summary>
		/// <param name="edaCase">The EDA case this process will run on</param>
		/// <param name="config">Configuration information for this process</param>
		protected JobProcessBase(IEdaCase edaCase, ProcessConfig config)
			: base(edaCase, config)
		{
		}

		#region Overrides of ProcessBase

		/// <summary>
		///     Contains a single iteration of a process
		/// </summary>
		protected override void ExecuteProcess()
		{
			var jobRepo = EdaCase.JobsModel;

			Job nextJob = null;

			Exception lastException = null;

			try
			{
				// The claim is inside the try, but if GetJob throws then nextJob is null and the
				// log line in the catch throws again.
				nextJob = jobRepo.GetJob(Activity, ProcessAgent);

				if (nextJob == null)
				{
					Log.Info("Job appears to have been claimed by another server.  Skipping job.");
					return;
				}

				// The job runs on its own thread so this loop can report progress every 2 seconds
				// and abort it on cancel.
				var jobProcess = new System.Threading.Thread(
					() => { lastException = ProcessJob(nextJob); });

				jobProcess.Start();

				while (jobProcess.IsAlive)
				{
					System.Threading.Thread.Sleep(2000);

					UpdateProcess();

					if (Cancelled)
					{
						// Thread.Abort is not supported on every runtime; here it works only
						// because the target is .NET Framework.
						jobProcess.Abort();
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error($"An error occurred while performing job Id: {nextJob.ID.ToString()}, number of attempts so far: {nextJob.Attempts.ToString()}, {ex.ToLogMessage()}");
				lastException = ex;
			}

			// The outcome checks run after the try, so nextJob is null here only when GetJob
			// threw.
			if (Cancelled)
			{
				Log.Info(Activity + " process canceled");
				jobRepo.JobCancelled(nextJob);
			}
			else if (lastException != null)
			{
				// Uses >= where the other job processes use >, so a job here is aborted one
				// attempt sooner.
				if (nextJob.Attempts >= EdaCase.Properties.MaxAgentAttempts)
				{
					Log.Error(
						$"Number of attempts has been exceeded while performing job Id: {nextJob.ID.ToString()}," +
						$" Parameter: {nextJob.Parameter.ToString()}, Config: {nextJob.Config}. The job has been removed from the queue.");
					jobRepo.JobAborted(nextJob);
				}
				else
				{
					// We do not want to requeue a job that has errored out before it reached the max attempts
				}
			}
			else if (jobRepo.IsJobOutdated(nextJob))
			{
				Log.Error(
					"Job completed successfully, but data has changed while the job was being executed.  Job will be re-queued");
				jobRepo.JobNeedsToBeReRun(nextJob);
			}
			else
			{
				jobRepo.JobCompleted(nextJob);
			}
		}

		#endregion

		/// <summary>
		///     Processes the proc it job during process
		/// </summary>
		protected abstract Exception ProcessJob(Job job);
	}
}
