/*
 * Packages the TAPI process memory use in bytes as a telemetry metric, tagged with a ProcessName
 * dimension so processes stay distinct.
 */
using System;
using System.Collections.Generic;

namespace Relativity.TransferApi.Core.Telemetry.Metrics.Process
{
	internal sealed class RamTapiUsageMetric : TelemetryMetric
	{
		public RamTapiUsageMetric(Guid correlationId, DateTime timestamp, string processName, float value)
			: base(
				"RAM TAPI Usage [bytes]",
				"TapiProcessRamUsage",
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
