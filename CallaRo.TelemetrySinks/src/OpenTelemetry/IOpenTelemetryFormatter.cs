/*
 * Converts an event dimension value into a form the exporter accepts.
 */
namespace CallaRo.TelemetrySinks.OpenTelemetry
{
	internal interface IOpenTelemetryFormatter
	{
		object Format(object attribute);
	}
}
