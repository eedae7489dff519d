/*
 * Component values written to log events; the enricher uses TelemetrySinks.
 */
namespace CallaRo.TelemetrySinks.Logging
{
	internal enum Operation
	{
		TelemetrySinks = 0
	}
}
