/*
 * Chained builder: AddAttribute returns a new wrapper, and SendEvent emits the accumulated
 * attributes.
 */
using System;

namespace CallaRo.TelemetrySinks.OpenTelemetry
{
	internal interface IOpenTelemetrySerilogWrapper : IDisposable
	{
		IOpenTelemetrySerilogWrapper AddAttribute(string key, object value);

		void SendEvent();
	}
}
