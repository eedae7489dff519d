/*
 * Turns one transfer statistics snapshot into a failed-items count metric that keeps the
 * snapshot's correlation id and timestamp.
 */
namespace Relativity.TransferApi.Core.Telemetry.Metrics.ProgressReporting
{
	using Relativity.TransferApi.Interfaces.Dto;

	internal class CurrentFailedItemsTransferStatisticsMetric : TelemetryMetric
	{
		public CurrentFailedItemsTransferStatisticsMetric(TransferStatistics ts)
			: base("Current Failed Items", "CurrentFailedItems", ts.CurrentItemsFailed, ts.CorrelationId, ts.Timestamp)
		{
		}
	}
}
