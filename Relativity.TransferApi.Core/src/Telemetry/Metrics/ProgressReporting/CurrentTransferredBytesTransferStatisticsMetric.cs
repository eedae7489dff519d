/*
 * Turns one transfer statistics snapshot into a transferred-bytes metric that keeps the snapshot's
 * correlation id and timestamp.
 */
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Core.Telemetry.Metrics.ProgressReporting
{
	internal class CurrentTransferredBytesTransferStatisticsMetric : TelemetryMetric
	{
		public CurrentTransferredBytesTransferStatisticsMetric(TransferStatistics ts)
			: base($"Current Transferred Bytes", "CurrentTransferredBytes", ts.CurrentBytesTransferred, ts.CorrelationId, ts.Timestamp)
		{
		}
	}
}
