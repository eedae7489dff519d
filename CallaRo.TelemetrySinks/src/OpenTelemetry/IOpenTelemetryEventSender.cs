/*
 * Sends one telemetry event; disposing releases the underlying event exporter.
 */
using System;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace CallaRo.TelemetrySinks.OpenTelemetry
{
	internal interface IOpenTelemetryEventSender : IDisposable
	{
		void Send(ITelemetryEvent telemetryEvent);
	}
}
