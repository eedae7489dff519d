/*
 * Turns one transfer statistics snapshot into a current transfer rate metric in Mbps. The metric
 * carries the snapshot's correlation id and timestamp unchanged.
 */
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Core.Telemetry.Metrics.ProgressReporting
{
	internal class CurrentTransferRateTransferStatisticsMetric : TelemetryMetric
	{
		public CurrentTransferRateTransferStatisticsMetric(TransferStatistics ts)
			: base($"Current Transfer Rate [Mbps]", "CurrentTransferRateMbps", ts.CurrentTransferRateMbps, ts.CorrelationId, ts.Timestamp)
		{
		}
	}
}
