/*
 * Wraps a caller-named fragmentation value as a telemetry metric under one fixed display name
 * shared by every bucket.
 */
using System;

namespace Relativity.TransferApi.Core.Telemetry.Metrics
{
	internal class DatasetFragmentationMetric : TelemetryMetric
	{
		public DatasetFragmentationMetric(string name, double value, Guid correlationId, DateTime timestamp)
			: base("Data fragmentation bucket", name, value, correlationId, timestamp)
		{
		}
	}
}
