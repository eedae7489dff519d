namespace Relativity.TransferApi.Core.Telemetry.Events
{
	using System;

	using Relativity.TransferApi.Interfaces;
	using Relativity.TransferApi.Interfaces.Dto;
	using Relativity.TransferApi.Interfaces.Telemetry;

	/// <summary>
	/// Represents a TransferResult object in old schema.
	/// </summary>
	[Obsolete("Legacy telemetry uses attribute names non-compliant with GarmeVex schema and shouldn't be used." +
	          "Use class with no 'Legacy' prefix instead. For more information see REL-690695.")]
	internal class LegacyTransferResultEvent : LegacyTelemetryItem, ITelemetryEvent
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LegacyTransferResultEvent" /> class.
		/// </summary>
		/// <param name="tp">TransferResult from succeeded or failed transfer operation.</param>
		/// <param name="failureCategory">The error category.</param>
		public LegacyTransferResultEvent(TransferResult tp, FailureCategory? failureCategory = null)
			: base(tp.CorrelationId, tp.Timestamp)
		{
			AddDimension("Status", tp.State.Status);
			AddDimension("TotalTransferredBytes", tp.TotalBytes);
			AddDimension("TotalTransferredFiles", tp.TotalFiles);
			AddDimension("TotalFilesSkipped", tp.TotalFilesSkipped);
			AddDimension("TotalFilesFailed", tp.TotalFilesFailed);
			// Stored as fractional seconds, for example 90.5 for a run of 1 minute 30.5 seconds.
			AddDimension("ElapsedInSeconds", tp.Elapsed.TotalSeconds);
			AddDimension("TotalTransferredEmptyDirectories", tp.TotalEmptyDirectories);
			AddDimension("TotalEmptyDirectoriesFailed", tp.TotalEmptyDirectoriesFailed);
			AddDimension("TotalEmptyDirectoriesSkipped", tp.TotalEmptyDirectoriesSkipped);
			AddDimension("TotalRequestedBytes", tp.TotalRequestedBytes);
			AddDimension("TotalRequestedFiles", tp.TotalRequestedFiles);
			// An empty string rather than null when no exception was recorded; otherwise it holds
			// only the type name, not the message.
			AddDimension("MostFrequentFailure", tp.MostFrequentException == null ? string.Empty : tp.MostFrequentException.GetType().ToString());
			// Empty when no category is given; otherwise the enum's name.
			AddDimension("ErrorCategory", failureCategory.HasValue ? failureCategory.ToString() : string.Empty);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LegacyTransferResultEvent" /> class.
		/// </summary>
		/// <param name="correlationId">Id that helps to correlate events that belong to the same transfer operation.</param>
		/// <param name="timestamp">Timestamp of the transfer operation.</param>
		/// <param name="exception">Exception that occured during transfer.</param>
		/// <param name="failureCategory">The error category.</param>
		public LegacyTransferResultEvent(Guid correlationId, DateTime timestamp, Exception exception, FailureCategory? failureCategory = null)
			: base(correlationId, timestamp)
		{
			// All dimensions with 'Status' empty value cannot be sent (cannot be created from TelemetryItemSerializer in TransferApi.CLI)
			// so we explicitly define the top level meaning of 'Status' as 'Exception' explicitly.
			AddDimension("Status", "Exception");
			// The exception is dereferenced, so this constructor needs a non-null exception.
			AddDimension("ExceptionMessage", exception.Message);
			AddDimension("ExceptionType", exception.GetType().ToString());
			AddDimension("ErrorCategory", failureCategory.HasValue ? failureCategory.ToString() : string.Empty);
		}

		public override string DisplayName => "Transfer Result";

		public override string Name => "TransferResult";
	}
}
