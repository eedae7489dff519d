/*
 * Reports an estimated time as a metric in seconds via TotalSeconds; for example, 1 minute 30
 * seconds becomes 90.0.
 */
using System;

namespace Relativity.TransferApi.Core.Telemetry.Metrics.ProgressReporting
{
	internal class EstimatedTimeTransferStatisticsMetric : TelemetryMetric
	{
		public EstimatedTimeTransferStatisticsMetric(Guid correlationId, DateTime timestamp, TimeSpan estimatedTime)
			: base("Estimated [sec]", "EstimatedInSeconds", estimatedTime.TotalSeconds, correlationId, timestamp)
		{
		}
	}
}
