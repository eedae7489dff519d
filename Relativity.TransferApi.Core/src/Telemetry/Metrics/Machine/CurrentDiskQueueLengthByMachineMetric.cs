/*
 * Packages a sampled disk queue length as a telemetry metric with fixed display and metric names;
 * it is marked obsolete, so any use draws a compiler warning.
 */
using System;

namespace Relativity.TransferApi.Core.Telemetry.Metrics.Machine
{
    [Obsolete("Metric no longer in use, will be removed soon.")]
    internal class CurrentDiskQueueLengthByMachineMetric : TelemetryMetric
    {
        public CurrentDiskQueueLengthByMachineMetric(Guid correlationId, DateTime timestamp, float value)
            : base("Current Disk Queue Length", "CurrentDiskQueueLength", value, correlationId, timestamp)
        {
        }
    }
}
