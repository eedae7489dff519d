namespace Relativity.TransferApi.Interfaces.Dto
{
	using System;
	using Relativity.TransferApi.Interfaces.TransferStates;

	/// <summary>
	/// Represents summary related a completed a transfer operation.
	/// </summary>
	public class TransferStatistics 
    {
        /// <summary>
        /// Number of megabits in a single byte.
        /// </summary>
        private const double MegabitsPerByte = 7.62939453125e-06;

        /// <summary>
        /// Represents lazily calculated estimation of the remaining transfer time.
        /// </summary>
        private readonly Lazy<TimeSpan?> _estimatedTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransferStatistics"/> class.
        /// </summary>
        /// <param name="correlationId">The unique identifier associated with the transfer which generated the instance.</param>
        /// <param name="timestamp">The time at which the instance was created.</param>
        /// <param name="elapsed">The amount of time associated with the transfer which generated the instance.</param>
        /// <param name="currentBytesTransferred">The current number of bytes which have been transferred.</param>
        /// <param name="currentItemsTransferred">The current number of the items which have been transferred.</param>
        /// <param name="currentItemsFailed">The current number of the items, which failed to be transferred.</param>
        /// <param name="currentItemsSkipped">The current number of the items, which was skipped during transfer.</param>
        /// <param name="currentTransferRate">The current transfer rate (MBPS).</param>
        /// <param name="averageTransferRate">The average transfer rate (MBPS) for the duration of the transfer.</param>
        /// <param name="totalBytes">The total number of bytes associated with the transfer.</param>
        /// <param name="totalItems">The total number of items associated with the transfer.</param>
        /// <param name="percentageProgress">Represents percentage estimation of transfer progress.</param>
        /// <param name="transferState">The state information associated with the statistics.</param>
        public TransferStatistics(
			Guid correlationId,
			DateTime timestamp,
			TimeSpan elapsed,
			long currentBytesTransferred,
			long currentItemsTransferred,
			long currentItemsFailed,
			long currentItemsSkipped,
			double currentTransferRate,
			double averageTransferRate,
			long? totalBytes = null,
			long? totalItems = null,
			float? percentageProgress = null,
			ITransferState transferState = null)
		{
			CorrelationId = correlationId;
			Timestamp = timestamp;
			Elapsed = elapsed;
			CurrentBytesTransferred = currentBytesTransferred;
			CurrentFilesTransferred = currentItemsTransferred;
			CurrentFilesFailed = currentItemsFailed;
			CurrentFilesSkipped = currentItemsSkipped;
			// A null state is treated as in progress, so the estimate is computed rather than
			// forced to zero.
			TransferState = transferState ?? new TransferInProgress();

			TotalBytes = totalBytes;
			TotalFiles = totalItems;
			PercentageProgress = percentageProgress;
			CurrentTransferRateMbps = currentTransferRate;
			AverageTransferRateMbps = averageTransferRate;
            // Lazy defers the estimate until first read and then reuses it; every input is set
            // above and never changes afterward.
            _estimatedTime = new Lazy<TimeSpan?>(CalculateEstimatedTime);
		}

		/// <summary>
		/// Gets a unique identifier associated with the transfer which generated the instance.
		/// </summary>
		public Guid CorrelationId { get; }

		/// <summary>
		/// Gets the time stamp at which the instance was created.
		/// </summary>
		public DateTime Timestamp { get; }

		/// <summary>
		/// Gets the amount of time associated with the transfer which generated the instance.
		/// </summary>
		public TimeSpan Elapsed { get; }

		/// <summary>
		/// Gets the state information associated with the statistics.
		/// </summary>
		public ITransferState TransferState { get; }

		/// <summary>
		/// Gets the current number of bytes which have been transferred.
		/// </summary>
		public long CurrentBytesTransferred { get; }

		/// <summary>
		/// Gets the current number of the items which have been transferred.
		/// </summary>
		[Obsolete(
			"This property is obsolete due to naming adjustments. Please use CurrentItemsTransferred property instead (behavior of the property haven't changed).")]
		public long CurrentFilesTransferred { get; }

		/// <summary>
		/// Gets the current number of the items which failed to be transferred.
		/// </summary>
		[Obsolete("This property is obsolete due to naming adjustments. Please use CurrentItemsFailed property instead (behavior of the property haven't changed).")]
		public long CurrentFilesFailed { get; }

		/// <summary>
		/// Gets the current number of the items which were skipped during transfer.
		/// </summary>
		[Obsolete("This property is obsolete due to naming adjustments. Please use CurrentItemsSkipped property instead (behavior of the property haven't changed).")]
		public long CurrentFilesSkipped { get; }

		/// <summary>
		/// Gets the percentage progress of the transfer (expressed on scale from 0.0 to 1.0).
		/// </summary>
		public float? PercentageProgress { get; }

		/// <summary>
		/// Gets the average transfer rate (MBPS) for the duration of the transfer.
		/// </summary>
		public double AverageTransferRateMbps { get; }

		/// <summary>
		/// Gets the current transfer rate (MBPS).
		/// </summary>
		public double CurrentTransferRateMbps { get; }

		/// <summary>
		/// Null when the remaining time cannot be estimated; zero once the transfer is no longer in
		/// progress.
		/// </summary>
		public TimeSpan? EstimatedTime => this._estimatedTime.Value;

		/// <summary>
		/// Returns the same value as the obsolete property, so both names stay in step.
		/// </summary>
		public long CurrentItemsTransferred => this.CurrentFilesTransferred;

		public long CurrentItemsFailed => this.CurrentFilesFailed;

		public long CurrentItemsSkipped => this.CurrentFilesSkipped;

		/// <summary>
		/// Gets the total number of bytes associated with the transfer.
		/// </summary>
		public long? TotalBytes { get; }

		/// <summary>
		/// Gets the total number of items associated with the transfer.
		/// </summary>
		[Obsolete("This property is obsolete due to naming adjustments. Please use TotalItems property instead (behavior of the property haven't changed).")]
		public long? TotalFiles { get; }

		/// <summary>
		/// Returns the same value as the obsolete TotalFiles property.
		/// </summary>
		public long? TotalItems => this.TotalFiles;

		private TimeSpan? CalculateEstimatedTime()
		{
			// Any state other than TransferInProgress means nothing is left to transfer, so the
			// estimate is zero.
			if (!(this.TransferState is TransferInProgress))
			{
				return TimeSpan.Zero;
			}

			// Without a total, with more bytes sent than the total, or with no positive rate,
			// there is no meaningful estimate.
			if (!this.TotalBytes.HasValue || this.TotalBytes < this.CurrentBytesTransferred || this.AverageTransferRateMbps <= 0)
			{
				return null;
			}

			// Dividing the rate by megabits per byte gives bytes per second. Example: 2,000,000
			// bytes left at 8 Mbps is 8 / 7.62939453125e-06 = 1,048,576 bytes per second, about
			// 1.9 seconds.
			var estimatedSeconds = (this.TotalBytes.Value - this.CurrentBytesTransferred) / (this.AverageTransferRateMbps / MegabitsPerByte);

			return NormalizeTimeSpanForSeconds(estimatedSeconds);
		}

		/// <summary>
		/// Clamps seconds into the range TimeSpan can represent.
		/// </summary>
		private static TimeSpan? NormalizeTimeSpanForSeconds(double seconds)
		{
			// Zero or negative seconds give TimeSpan.Zero rather than a negative span.
			if (seconds <= 0)
			{
				return TimeSpan.Zero;
			}

			// Values above the TimeSpan maximum return MaxValue, because FromSeconds would throw
			// on overflow.
			return seconds > TimeSpan.MaxValue.TotalSeconds ? TimeSpan.MaxValue : TimeSpan.FromSeconds(seconds);
		}
	}
}
