namespace Relativity.TransferApi.Interfaces.Telemetry
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// What a sink reads of a telemetry event. Every <see cref="ITelemetryItem"/> is one, so any
	/// item (and any metric) can be sent as an event.
	/// </summary>
	public interface ITelemetryEvent
	{
		string Name { get; }

		Guid CorrelationId { get; }

		DateTime Timestamp { get; }

		IReadOnlyDictionary<string, object> Dimensions { get; }
	}
}
