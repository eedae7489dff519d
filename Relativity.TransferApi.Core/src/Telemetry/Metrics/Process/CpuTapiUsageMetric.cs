/*
 * Packages a TAPI process CPU usage percentage as a telemetry metric. The process name goes in as
 * a ProcessName dimension, so readings from separate processes stay apart.
 */
using System;
using System.Collections.Generic;

namespace Relativity.TransferApi.Core.Telemetry.Metrics.Process
{
	internal sealed class CpuTapiUsageMetric : TelemetryMetric
	{
		public CpuTapiUsageMetric(Guid correlationId, DateTime timestamp, string processName, float value)
			: base(
				"CPU TAPI Usage [%]",
				"TapiProcessCpuUsage",
				value,
				correlationId,
				timestamp,
				new
				Dictionary<string, object>
				{
					{
						"ProcessName", processName
					}
				})
		{
		}
	}
}
