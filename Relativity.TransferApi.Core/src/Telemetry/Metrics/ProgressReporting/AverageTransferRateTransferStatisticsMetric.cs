/*
 * Turns one transfer statistics snapshot into an average-rate metric in Mbps, reusing that
 * snapshot's correlation id and timestamp.
 */
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Core.Telemetry.Metrics.ProgressReporting
{
	internal class AverageTransferRateTransferStatisticsMetric : TelemetryMetric
	{
		public AverageTransferRateTransferStatisticsMetric(TransferStatistics ts)
			: base("Average Rate [Mbps]", "AverageRateMbps", ts.AverageTransferRateMbps, ts.CorrelationId, ts.Timestamp)
		{
		}
	}
}
