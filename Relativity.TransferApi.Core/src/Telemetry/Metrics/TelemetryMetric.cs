/*
 * Base for numeric telemetry metrics. It adds a display name, a metric name and a double value to
 * the correlation id and timestamp handled by TelemetryItem. Optional extra dimensions are copied
 * in at construction.
 */
using System;
using System.Collections.Generic;

using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry.Metrics
{
	internal abstract class TelemetryMetric : TelemetryItem, ITelemetryMetric
	{
		protected TelemetryMetric(
			string displayName,
			string name,
			double value,
			Guid correlationId,
			DateTime timestamp,
			IReadOnlyDictionary<string, object> dimensions = null) : base(correlationId, timestamp)
		{
			DisplayName = displayName;
			Name = name;
			Value = value;

			// A null dimensions map is allowed and simply adds no dimensions.
			if (dimensions != null)
			{
				this.AddDimension(dimensions);
			}
		}

		public override string DisplayName { get; }

		public override string Name { get; }

		public double Value { get; }
	}
}
