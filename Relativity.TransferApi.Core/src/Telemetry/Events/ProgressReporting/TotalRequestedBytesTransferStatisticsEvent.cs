/*
 * Telemetry event carrying only the total requested bytes from a statistics snapshot, reusing the
 * snapshot's correlation id and timestamp.
 */
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Core.Telemetry.Events.ProgressReporting
{
	class TotalRequestedBytesTransferStatisticsEvent : TelemetryItem
	{
		public TotalRequestedBytesTransferStatisticsEvent(TransferStatistics ts)
			: base(ts.CorrelationId, ts.Timestamp)
		{
			AddDimension("job.requested_bytes", ts.TotalBytes);
		}

		public override string Name => "TotalRequestedBytes";
	}
}
