/*
 * Packages a sampled machine-wide CPU usage percentage as a telemetry metric, widening the float
 * value to double.
 */
using System;

namespace Relativity.TransferApi.Core.Telemetry.Metrics.Machine
{
	internal sealed class CpuTotalMachineUsageMetric : TelemetryMetric
	{
		public CpuTotalMachineUsageMetric(Guid correlationId, DateTime timestamp, float value)
			: base("CPU Machine Total Usage [%]", "TotalMachineCpuUsage", value, correlationId, timestamp)
		{
		}
	}
}
