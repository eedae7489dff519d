namespace CallaRo.Interfaces.ProgressReporting
{
	using System;

	/// <summary>
	/// Represents the result of a diagnostic test.
	/// </summary>
	public sealed class DiagnosticJobResult
	{
		/// <summary>
		/// 131072 is 1024 × 1024 / 8, the number of bytes in 2^20 bits. Dividing bytes per second
		/// by it gives megabits per second: 10,485,760 bytes in 10 s is 1,048,576 B/s, or 8.0.
		/// </summary>
		private const double _BITS_PER_MEGABYTE = 131072d;

		/// <summary>
		/// Initializes a new instance of the <see cref="DiagnosticJobResult"/> class.
		/// </summary>
		/// <param name="totalBytes">Which contains the number of bytes transferred.</param>
		/// <param name="elapsed">Which contains the total duration of the test.</param>
		/// <param name="correlationId">ID of the test to correlate events sent on the progress channel.</param>
		public DiagnosticJobResult(long totalBytes, TimeSpan elapsed, Guid correlationId)
		{
			// Double division does not throw. A zero elapsed gives Infinity, or NaN when
			// totalBytes is also zero.
			this.AverageTransferRate = ((totalBytes / elapsed.TotalSeconds) / _BITS_PER_MEGABYTE);
			this.CorrelationId = correlationId;
			this.IsSuccess = true;
			this.FailureReason = string.Empty;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DiagnosticJobResult"/> class.
		/// </summary>
		/// <param name="correlationId">ID of the test to correlate events sent on the progress channel.</param>
		/// <param name="failureReason">A message that indicates the Diagnostic download test failed and contains the reason for the failure.</param>
		public DiagnosticJobResult(Guid correlationId, string failureReason = "")
		{
			// failureReason defaults to an empty string, so an empty FailureReason does not mean
			// success. Read IsSuccess instead.
			this.AverageTransferRate = 0;
			this.CorrelationId = correlationId;
			this.IsSuccess = false;
			this.FailureReason = failureReason;
		}

		/// <summary>
		/// Gets the average transfer rate throughout the test.
		/// </summary>
		public double AverageTransferRate { get; }

		/// <summary>
		/// Gets a value indicating whether gets whether the diagnostic download test was a success or a failure.
		/// </summary>
		public bool IsSuccess { get; }

		/// <summary>
		/// Gets a unique identifier that represents a unique Diagnostic Download test.
		/// </summary>
		public Guid CorrelationId { get; }

		/// <summary>
		/// Gets a message that indicates the Diagnostic download test failed and contains the reason for the failure.
		/// </summary>
		public string FailureReason { get; }
	}
}
