/*
 * Telemetry event for the end of a transfer job, built in one of two ways. The first constructor
 * reports a finished TransferResult: status, byte and item counts, duration, requested totals, and
 * start and end times. The second reports a job that ended in an exception, with the result fixed
 * to "Exception" plus the exception's message and type.
 */
using System;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Core.Telemetry.Events
{
	class TransferResultEvent : TelemetryItem
	{
		public TransferResultEvent(TransferResult tr, DateTime startTime, DateTime endTime, FailureCategory? failureCategory = null)
			: base(tr.CorrelationId, tr.Timestamp)
		{
			AddDimension("job.result", tr.State.Status);
			AddDimension("job.total_bytes", tr.TotalBytes);
			AddDimension("job.successful_count", tr.TotalFiles);
			AddDimension("job.skipped_count", tr.TotalFilesSkipped);
			AddDimension("job.errored_count", tr.TotalFilesFailed);
			// Duration in whole milliseconds; the fraction is dropped by the int cast.
			AddDimension("job.duration", (int)tr.Elapsed.TotalMilliseconds);
			AddDimension("job.empty_directories.successful_count", tr.TotalEmptyDirectories);
			AddDimension("job.empty_directories.errored_count", tr.TotalEmptyDirectoriesFailed);
			AddDimension("job.empty_directories.skipped_count", tr.TotalEmptyDirectoriesSkipped);
			AddDimension("job.requested_bytes", tr.TotalRequestedBytes);
			AddDimension("job.requested_count", tr.TotalRequestedFiles);

			AddDimension("job.start_time", startTime.ToEpoch());
			AddDimension("job.end_time", endTime.ToEpoch());

			if (tr.MostFrequentException != null)
				AddDimension("job.failure_reason", tr.MostFrequentException.GetType().ToString());
			// Added only when a category is given; the nullable's ToString yields the enum member
			// name.
			if (failureCategory != null)
				AddDimension("job.failure_category", failureCategory.ToString());
		}

		public TransferResultEvent(
			Guid correlationId, 
			DateTime timestamp,
			DateTime startTime, 
			DateTime endTime,
			Exception exception,
			FailureCategory? failureCategory = null)
			: base(correlationId, timestamp)
		{
			AddDimension("job.result", "Exception");
			// The exception is dereferenced without a check, so callers must pass a non-null
			// exception.
			AddDimension("exception.message", exception.Message);
			AddDimension("exception.type", exception.GetType().ToString());
			AddDimension("job.start_time", startTime.ToEpoch());
			AddDimension("job.end_time", endTime.ToEpoch());

			if (failureCategory != null)
				AddDimension("job.failure_category", failureCategory.ToString());
		}

		public override string Name => "TransferResult";
	}
}
