/*
 * Turns one transfer statistics snapshot into a skipped-items count metric that keeps the
 * snapshot's correlation id and timestamp.
 */
namespace Relativity.TransferApi.Core.Telemetry.Metrics.ProgressReporting
{
	using Relativity.TransferApi.Interfaces.Dto;

	internal class CurrentSkippedItemsTransferStatisticsMetric : TelemetryMetric
	{
		public CurrentSkippedItemsTransferStatisticsMetric(TransferStatistics ts)
			: base("Current Skipped Items", "CurrentSkippedItems", ts.CurrentItemsSkipped, ts.CorrelationId, ts.Timestamp)
		{
		}
	}
}
