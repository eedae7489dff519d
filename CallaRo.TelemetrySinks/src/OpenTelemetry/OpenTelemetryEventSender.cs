/*
 * Turns a telemetry event into one OTLP log record: every dimension is formatted and attached as a
 * property, then the event name is added under "name" and the record is written.
 */
using System.Linq;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace CallaRo.TelemetrySinks.OpenTelemetry
{
	internal class OpenTelemetryEventSender : IOpenTelemetryEventSender
	{
		private readonly IOpenTelemetryFormatter _formatter;
		private readonly IOpenTelemetrySerilogWrapper _serilogWrapper;

		public OpenTelemetryEventSender(IOpenTelemetryFormatter formatter, IOpenTelemetrySerilogWrapper serilogWrapper)
		{
			_formatter = formatter;
			_serilogWrapper = serilogWrapper;
		}

		public void Send(ITelemetryEvent telemetryEvent)
		{
			GetLoggerWithEnrichedDimensions(telemetryEvent)
				.AddAttribute("name", telemetryEvent.Name)
				.SendEvent();
		}

		public void Dispose()
		{
			_serilogWrapper?.Dispose();
		}

		private IOpenTelemetrySerilogWrapper GetLoggerWithEnrichedDimensions(ITelemetryEvent telemetryEvent)
		{
			// Aggregate starts from the shared base wrapper and each step returns a new one, so
			// the base never accumulates dimensions between calls.
			return telemetryEvent
				.Dimensions
				.Aggregate(_serilogWrapper,
					(now, attribute) => now.AddAttribute(attribute.Key, _formatter.Format(attribute.Value)));
		}
	}
}
