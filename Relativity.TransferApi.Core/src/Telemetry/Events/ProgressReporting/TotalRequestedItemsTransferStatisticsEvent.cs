/*
 * Telemetry event carrying only the total requested item count from a statistics snapshot, reusing
 * the snapshot's correlation id and timestamp.
 */
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Core.Telemetry.Events.ProgressReporting
{
	class TotalRequestedItemsTransferStatisticsEvent : TelemetryItem
	{
		public TotalRequestedItemsTransferStatisticsEvent(TransferStatistics ts)
			: base(ts.CorrelationId, ts.Timestamp)
		{
			AddDimension("job.requested_count", ts.TotalItems);
		}

		public override string Name => "TotalRequestedItems";
	}
}
