namespace Relativity.TransferApi.Interfaces.Telemetry
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Represents an interface of a telemetry item which is used to simulate a telemetry event or metric.
	/// </summary>
	public interface ITelemetryItem : ITelemetryEvent
	{
		/// <summary>
		/// Gets the name of the item.
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// Gets the type name of the item.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Gets a value unique to a logical operation.
		/// </summary>
		Guid CorrelationId { get; }

		/// <summary>
		/// Gets the time associated with [only valid for Elapsed events] as computed by a telemetry system.
		/// </summary>
		DateTime Timestamp { get; }

		/// <summary>
		/// Gets name/value pairs captured within telemetry data.
		/// </summary>
		IReadOnlyDictionary<string, object> Dimensions { get; }
	}
}
