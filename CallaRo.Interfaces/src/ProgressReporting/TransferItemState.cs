namespace CallaRo.Interfaces.ProgressReporting
{
	using System;

	/// <summary>
	/// Represents the current state of file transfer operation.
	/// </summary>
	public sealed class TransferItemState
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TransferItemState"/> class.
		/// </summary>
		/// <param name="correlationId">The correlation Id.</param>
		/// <param name="timestamp">The timestamp.</param>
		/// <param name="source">Path of the source file.</param>
		/// <param name="destination">Path of the destination file.</param>
		/// <param name="elapsed">The timespan of the completed transfer item.</param>
		/// <param name="exception">An optional exception.</param>
		public TransferItemState(Guid correlationId, DateTime timestamp, string source, string destination, TimeSpan elapsed, Exception exception = null)
		{
			// Nothing is validated. Source and Destination are kept exactly as passed, including
			// null or empty strings.
			this.CorrelationId = correlationId;
			this.Timestamp = timestamp;
			this.Source = source;
			this.Destination = destination;
			this.Elapsed = elapsed;
			// When no exception is passed, this stays null. That is how an item with no recorded
			// error is represented.
			this.Exception = exception;
		}

		/// <summary>
		/// Gets the correlation id.
		/// </summary>
		public Guid CorrelationId { get; }

		/// <summary>
		/// Gets a value indicating the timestamp of the transfer item event was emitted.
		/// </summary>
		public DateTime Timestamp { get; }

		/// <summary>
		/// Gets a value indicating the source path.
		/// </summary>
		public string Source { get; }

		/// <summary>
		/// Gets a value indicating the destination path.
		/// </summary>
		public string Destination { get; }

		/// <summary>
		/// Gets a value indicating the elapsed duration.
		/// </summary>
		public TimeSpan Elapsed { get; }

		/// <summary>
		/// Gets a value indicating the exception details.
		/// </summary>
		public Exception Exception { get; }
	}
}
