namespace CallaRo.Interfaces.ProgressReporting
{
	using System;
	using CallaRo.Interfaces.ProgressReporting.JobStates;

	/// <summary>
	/// Represents the statistics data published by the transfer job.
	/// </summary>
	public sealed record TransferJobStatistics
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TransferJobStatistics"/> class.
		/// </summary>
		/// <param name="correlationId">The unique ID of the transfer job.</param>
		/// <param name="timestamp">The time the statistics were published.</param>
		/// <param name="elapsed">The elapsed duration of the job.</param>
		/// <param name="currentBytesTransferred">The number of bytes transferred so far.</param>
		/// <param name="currentItemsTransferred">The number of items transferred so far.</param>
		/// <param name="currentItemsFailed">The number of items failed so far.</param>
		/// <param name="currentItemsSkipped">The number of items skipped so far.</param>
		/// <param name="currentTransferRateMbps">The current transfer rate.</param>
		/// <param name="averageTransferRateMbps">The average transfer rate.</param>
		/// <param name="totalBytes">The total number of bytes.</param>
		/// <param name="totalItems">The total number of items.</param>
		/// <param name="estimatedTime">The estimated completion time.</param>
		/// <param name="jobState">The job state.</param>
		public TransferJobStatistics(
			Guid correlationId,
			DateTime timestamp,
			TimeSpan elapsed,
			long currentBytesTransferred,
			long currentItemsTransferred,
			long currentItemsFailed,
			long currentItemsSkipped,
			double currentTransferRateMbps,
			double averageTransferRateMbps,
			long? totalBytes = null,
			long? totalItems = null,
			TimeSpan? estimatedTime = null,
			ITransferJobState jobState = null)
		{
			// The optional totals and estimate stay null when the caller does not supply them.
			// Consumers must handle an unknown total.
			this.CorrelationId = correlationId;
			this.Timestamp = timestamp;
			this.Elapsed = elapsed;
			this.CurrentBytesTransferred = currentBytesTransferred;
			this.CurrentItemsTransferred = currentItemsTransferred;
			this.CurrentItemsFailed = currentItemsFailed;
			this.CurrentItemsSkipped = currentItemsSkipped;
			this.CurrentTransferRateMbps = currentTransferRateMbps;
			this.AverageTransferRateMbps = averageTransferRateMbps;
			this.TotalBytes = totalBytes;
			this.TotalItems = totalItems;
			this.EstimatedTime = estimatedTime;
			// A null job state is replaced, so JobState is never null. A snapshot built without a
			// state reads as in progress. The state classes do not override Equals, so two
			// otherwise identical records holding separate state instances compare unequal.
			this.JobState = jobState ?? new TransferJobInProgress();
		}

		/// <summary>
		/// This is the internal starting snapshot. Its totals are zero rather than null, its
		/// estimate is null, and its timestamp is UTC, unlike the free-form public overload.
		/// </summary>
		internal TransferJobStatistics(Guid correlationId)
		: this(
			correlationId: correlationId,
			timestamp: DateTime.UtcNow,
			elapsed: TimeSpan.Zero,
			currentBytesTransferred: 0,
			currentItemsTransferred: 0,
			currentItemsFailed: 0,
			currentItemsSkipped: 0,
			currentTransferRateMbps: 0,
			averageTransferRateMbps: 0,
			totalBytes: 0,
			totalItems: 0,
			estimatedTime: null,
			jobState: new TransferJobInProgress())
		{
		}

		/// <summary>
		/// Gets an instance of <see cref="TimeSpan"/> indicating the estimated completion time of the job.
		/// </summary>
		public TimeSpan? EstimatedTime { get; }

		/// <summary>
		/// Gets job status.
		/// </summary>
		public ITransferJobState JobState { get; }

		/// <summary>
		/// Gets the unique ID of the transfer job.
		/// </summary>
		public Guid CorrelationId { get; }

		/// <summary>
		/// Gets the time the statistics were published.
		/// </summary>
		public DateTime Timestamp { get; }

		/// <summary>
		/// Gets the elapsed duration of the job.
		/// </summary>
		public TimeSpan Elapsed { get; }

		/// <summary>
		/// Gets the number of items transferred so far.
		/// </summary>
		public long CurrentItemsTransferred { get; }

		/// <summary>
		/// Gets the number of bytes transferred so far.
		/// </summary>
		public long CurrentBytesTransferred { get; }

		/// <summary>
		/// Gets the number of items failed so far.
		/// </summary>
		public long CurrentItemsFailed { get; }

		/// <summary>
		/// Gets the number of items skipped so far.
		/// </summary>
		public long CurrentItemsSkipped { get; }

		/// <summary>
		/// Gets the total number of bytes.
		/// </summary>
		public long? TotalBytes { get; }

		/// <summary>
		/// Gets the total number of items.
		/// </summary>
		public long? TotalItems { get; }

		/// <summary>
		/// Gets the average transfer rate.
		/// </summary>
		public double AverageTransferRateMbps { get; }

		/// <summary>
		/// Gets the current transfer rate.
		/// </summary>
		public double CurrentTransferRateMbps { get; }
	}
}
