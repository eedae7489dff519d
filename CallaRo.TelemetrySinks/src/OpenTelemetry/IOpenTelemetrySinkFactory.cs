/*
 * Builds a telemetry sink from configuration, a host logger, a correlation id and attributes
 * attached to every exported event.
 */
using System;
using System.Collections.Generic;
using CallaRo.Core.Logging.Authentication;
using Relativity.TransferApi.Interfaces.Telemetry;
using Serilog;

namespace CallaRo.TelemetrySinks.OpenTelemetry
{
	internal interface IOpenTelemetrySinkFactory
	{
		ITelemetrySink Create(Configuration configuration, ILogger logger, Guid correlationId,
			IReadOnlyDictionary<string, object> eventAttributes);
	}
}
