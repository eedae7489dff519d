namespace CallaRo.Interfaces.ProgressReporting
{
	using System;
	using System.Collections.Generic;
	using CallaRo.Interfaces.ProgressReporting.JobStates;
	using Relativity.TransferApi.Interfaces;

	/// <summary>
	/// Represents the result of a executed transfer job.
	/// </summary>
	public sealed class TransferJobResult
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TransferJobResult"/> class.
		/// </summary>
		/// <param name="correlationId">The job's correlation ID.</param>
		/// <param name="timestamp">The job's completion date.</param>
		/// <param name="elapsed">The job's elapsed duration.</param>
		/// <param name="totalBytes">The job's total number of bytes transferred.</param>
		/// <param name="totalFilesTransferred">The job's total number of files transferred successfully.</param>
		/// <param name="totalFilesFailed">The job's total number of files failed to transfer.</param>
		/// <param name="totalFilesSkipped">The job's total number of files skipped during transfer.</param>
		/// <param name="jobState">The state of the job.</param>
		/// <param name="progressSteps">The collection of the progress steps.</param>
		public TransferJobResult(
			Guid correlationId,
			DateTime timestamp,
			TimeSpan elapsed,
			long totalBytes,
			long totalFilesTransferred,
			long totalFilesFailed,
			long totalFilesSkipped,
			ITransferJobState jobState,
			IReadOnlyCollection<StepProgress> progressSteps)
		{
			// This overload leaves the three empty-directory counts and FailureCategory null.
			// Callers can tell "not reported" apart from a real zero.
			this.CorrelationId = correlationId;
			this.Timestamp = timestamp;
			this.Elapsed = elapsed;
			// The counts are not checked against each other or against TotalBytes. Negative values
			// are also stored unchanged.
			this.TotalBytes = totalBytes;
			this.TotalFilesTransferred = totalFilesTransferred;
			this.TotalFilesFailed = totalFilesFailed;
			this.TotalFilesSkipped = totalFilesSkipped;
			// State and the step collection are stored by reference without null checks. Changes
			// to a mutable collection passed in stay visible through ProgressSteps.
			this.State = jobState;
			this.ProgressSteps = progressSteps;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TransferJobResult"/> class.
		/// </summary>
		/// <param name="correlationId">The job's correlation ID.</param>
		/// <param name="timestamp">The job's completion date.</param>
		/// <param name="elapsed">The job's elapsed duration.</param>
		/// <param name="totalBytes">The job's total number of bytes transferred.</param>
		/// <param name="totalFilesTransferred">The job's total number of files transferred successfully.</param>
		/// <param name="totalFilesFailed">The job's total number of files failed to transfer.</param>
		/// <param name="totalFilesSkipped">The job's total number of files skipped during transfer.</param>
		/// <param name="totalEmptyDirectoriesTransferred">The job's total number of empty directories transferred successfully.</param>
		/// <param name="totalEmptyDirectoriesFailed">The job's total number of empty directories failed to transfer.</param>
		/// <param name="totalEmptyDirectoriesSkipped">The job's total number of empty directories skipped during transfer.</param>
		/// <param name="state">The state of the job.</param>
		/// <param name="failureCategory">The job's failure category.</param>
		/// <param name="progressSteps">The collection of the progress steps.</param>
		public TransferJobResult(
			Guid correlationId,
			DateTime timestamp,
			TimeSpan elapsed,
			long totalBytes,
			long totalFilesTransferred,
			long totalFilesFailed,
			long totalFilesSkipped,
			long totalEmptyDirectoriesTransferred,
			long totalEmptyDirectoriesFailed,
			long totalEmptyDirectoriesSkipped,
			ITransferJobState state,
			FailureCategory? failureCategory,
			IReadOnlyCollection<StepProgress> progressSteps)
			: this(correlationId, timestamp, elapsed, totalBytes, totalFilesTransferred, totalFilesFailed, totalFilesSkipped, state, progressSteps)
		{
			// The chained constructor has already set the shared fields. Here only the extra
			// values are added, so these counts are never null from this overload.
			this.TotalEmptyDirectoriesTransferred = totalEmptyDirectoriesTransferred;
			this.TotalEmptyDirectoriesFailed = totalEmptyDirectoriesFailed;
			this.TotalEmptyDirectoriesSkipped = totalEmptyDirectoriesSkipped;
			// The category is stored as passed. Nothing here checks it against the state, so a
			// failure category may accompany any state.
			this.FailureCategory = failureCategory;
		}

		/// <summary>
		/// Gets the job's correlation ID.
		/// </summary>
		public Guid CorrelationId { get; }

		/// <summary>
		/// Gets the job's completion date.
		/// </summary>
		public DateTime Timestamp { get; }

		/// <summary>
		/// Gets the job's elapsed duration.
		/// </summary>
		public TimeSpan Elapsed { get; }

		/// <summary>
		/// Gets the job's total number of bytes transferred.
		/// </summary>
		public long TotalBytes { get; }

		/// <summary>
		/// Gets the job's total number of files transferred successfully.
		/// </summary>
		public long TotalFilesTransferred { get; }

		/// <summary>
		/// Gets the job's total number of files skipped during transfer.
		/// </summary>
		public long TotalFilesSkipped { get; }

		/// <summary>
		/// Gets the job's total number of files failed to transfer.
		/// </summary>
		public long TotalFilesFailed { get; }

		/// <summary>
		/// Gets the job's total number of empty directories transferred successfully.
		/// </summary>
		public long? TotalEmptyDirectoriesTransferred { get; }

		/// <summary>
		/// Gets the job's total number of empty directories failed to transfer.
		/// </summary>
		public long? TotalEmptyDirectoriesFailed { get; }

		/// <summary>
		/// Gets the job's total number of empty directories skipped during transfer.
		/// </summary>
		public long? TotalEmptyDirectoriesSkipped { get; }

		/// <summary>
		/// Gets the job's state.
		/// </summary>
		public ITransferJobState State { get; }

		/// <summary>
		/// Gets the collection of the progress steps.
		/// </summary>
		public IReadOnlyCollection<StepProgress> ProgressSteps { get; }

		/// <summary>
		/// Gets the job's failure category. Holds value only if job state is equal to <see cref="TransferJobFailed"/>.
		/// </summary>
		public FailureCategory? FailureCategory { get; }
	}
}
