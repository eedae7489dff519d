/*
 * Packages a sampled disk reads-per-second rate as a telemetry metric with fixed names; it is
 * obsolete, so any use raises a compiler warning.
 */
using System;

namespace Relativity.TransferApi.Core.Telemetry.Metrics.Machine
{
    [Obsolete("Metric no longer in use, will be removed soon.")]
    internal class DiskReadsByMachineMetric : TelemetryMetric
	{
       public DiskReadsByMachineMetric(Guid correlationId, DateTime timestamp, float value)
            : base("Disk Reads/sec", "DiskReadsPerSec", value, correlationId, timestamp)
        {
        }
    }
}
