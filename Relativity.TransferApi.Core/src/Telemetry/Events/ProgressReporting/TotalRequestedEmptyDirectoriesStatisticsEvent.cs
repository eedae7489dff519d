/*
 * Telemetry event reporting the requested empty-directory count; a null count is sent as 0, so an
 * unknown count and a zero count look the same.
 */
using System;

namespace Relativity.TransferApi.Core.Telemetry.Events.ProgressReporting
{
	class TotalRequestedEmptyDirectoriesStatisticsEvent : TelemetryItem
	{
		public TotalRequestedEmptyDirectoriesStatisticsEvent(
			Guid correlationId,
			DateTime timestamp,
			long? totalRequestedEmptyDirectories)
			: base(correlationId, timestamp)
		{
			AddDimension("job.empty_directories.requested_count", totalRequestedEmptyDirectories ?? 0);
		}

		public override string Name => "TotalRequestedDirectories";
	}
}
