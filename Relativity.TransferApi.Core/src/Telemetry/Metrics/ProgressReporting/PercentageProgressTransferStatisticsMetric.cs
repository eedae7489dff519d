/*
 * Reports a float progress percentage as a metric with fixed names, widened to double by the base
 * constructor.
 */
using System;

namespace Relativity.TransferApi.Core.Telemetry.Metrics.ProgressReporting
{
	internal class PercentageProgressTransferStatisticsMetric : TelemetryMetric
	{
		public PercentageProgressTransferStatisticsMetric(Guid correlationId, DateTime timestamp, float percentageProgress)
			: base("Progress [%]", "PercentageProgress", percentageProgress, correlationId, timestamp)
		{
		}
	}
}
