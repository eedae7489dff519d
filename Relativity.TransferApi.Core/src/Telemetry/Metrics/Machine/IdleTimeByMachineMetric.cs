/*
 * Packages a sampled percentage of disk idle time as a telemetry metric with fixed names; it is
 * obsolete, so any use raises a compiler warning.
 */
namespace Relativity.TransferApi.Core.Telemetry.Metrics.Machine
{
    using System;

    [Obsolete("Metric no longer in use, will be removed soon.")]
    internal class IdleTimeByMachineMetric : TelemetryMetric
	{
       public IdleTimeByMachineMetric(Guid correlationId, DateTime timestamp, float value)
            : base("% Idle Time", "PercentageIdleTime", value, correlationId, timestamp)
			{
			}
    }
}
