/*
 * Renders telemetry events and metrics as single text lines: a bracketed timestamp in the
 * culture's long time pattern, then the bracketed name, then the value for metrics only, then the
 * dimensions.
 */
using System.Collections.Generic;
using System.Linq;
using Relativity.TransferApi.Core.Interfaces.Telemetry.Sinks.File;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry.Sinks.File
{
	internal class FileTelemetryAdapter : IFileTelemetryAdapter
	{
		public string Adapt(ITelemetryEvent telemetryEvent)
		{
			string dimensions = FormatDimensions(telemetryEvent.Dimensions);
			return $"[{telemetryEvent.Timestamp:T}] [{telemetryEvent.Name}] {dimensions}";
		}

		public string Adapt(ITelemetryMetric telemetryMetric)
		{
			string dimensions = FormatDimensions(telemetryMetric.Dimensions);
			return $"[{telemetryMetric.Timestamp:T}] [{telemetryMetric.Name}] {telemetryMetric.Value} {dimensions}";
		}

		/// <summary>
		/// Each dimension becomes "(key, value)", joined by ", ". For example, {a: 1, b: x} gives
		/// "(a, 1), (b, x)". No dimensions give an empty string, leaving the line ending in a
		/// space.
		/// </summary>
		private static string FormatDimensions(IReadOnlyDictionary<string, object> dimensions)
		{
			IEnumerable<string> dimensionStrings = dimensions.Select(x => $"({x.Key}, {x.Value})");
			return string.Join(", ", dimensionStrings);
		}
	}
}
