/*
 * Turns one transfer statistics snapshot into a transferred-items count metric that keeps the
 * snapshot's correlation id and timestamp.
 */
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Core.Telemetry.Metrics.ProgressReporting
{
	internal class CurrentTransferredItemsTransferStatisticsMetric : TelemetryMetric
	{
		public CurrentTransferredItemsTransferStatisticsMetric(TransferStatistics ts)
			: base($"Current Transferred Items", "CurrentTransferredItems", ts.CurrentItemsTransferred, ts.CorrelationId, ts.Timestamp)
		{
		}
	}
}
