/*
 * Creates an OpenTelemetry sink: it checks the arguments, builds the endpoint configuration, wraps
 * the caller's logger with fixed attributes and the correlation id, then builds the event exporter
 * and the sink. Configuration errors throw before any logging. Failures while building the
 * exporter or the sink are logged as errors on the wrapped logger and rethrown.
 */
using System;
using System.Collections.Generic;
using CallaRo.Core.Logging;
using CallaRo.Core.Logging.Authentication;
using CallaRo.TelemetrySinks.Logging.Enrichment;
using CallaRo.TelemetrySinks.Utility;
using Relativity.TransferApi.Interfaces.Telemetry;
using Serilog;
using Serilog.Events;
using ILogger = Serilog.ILogger;

namespace CallaRo.TelemetrySinks.OpenTelemetry
{
	internal sealed class OpenTelemetrySinkFactory : IOpenTelemetrySinkFactory
	{
		private const string _GARMEVEX_JOB_ID_NAME = "job.id";

		public ITelemetrySink Create(Configuration configuration, ILogger logger, Guid correlationId,
			IReadOnlyDictionary<string, object> eventAttributes)
		{
			configuration.RequireNonNull(nameof(configuration));
			logger.RequireNonNull(nameof(logger));

			var otConfig = new OpenTelemetryConfiguration(configuration.OpenTelemetryAddress,
				configuration.OpenTelemetryAccessToken, configuration.AuthorizationSchema, eventAttributes);

			logger = ConfigureLogger(logger, correlationId);

			return CreateSink(otConfig, logger);
		}

		private static ITelemetrySink CreateSink(OpenTelemetryConfiguration configuration, ILogger logger)
		{
			try
			{
				IOpenTelemetrySerilogWrapper loggerConfiguration =
					OpenTelemetryExporterFactory.CreateEventExporter(configuration, configuration.EventAttributes);

				return new OpenTelemetrySink(new OpenTelemetryEventSender(new OpenTelemetryFormatter(), loggerConfiguration),
					logger, configuration);
			}
			catch (Exception e)
			{
				logger.Error(e, "Failed to create OpenTelemetry sink");
				// Rethrows the same exception with its original stack.
				throw;
			}
		}

		private static ILogger ConfigureLogger(ILogger logger, Guid correlationId)
		{
			// Events below Information are dropped here before they reach the caller's logger, and
			// the Verbose restriction adds no further filter; the correlation id is written under
			// both job.id and the shared correlation property.
			return new LoggerConfiguration()
				.MinimumLevel.Is(LogEventLevel.Information)
				.Enrich.FromLogContext()
				.Enrich.WithGarmeVexAttributes()
				.Enrich.WithProperty(_GARMEVEX_JOB_ID_NAME, correlationId)
				.Enrich.WithProperty(LoggerProperty.CorrelationId, correlationId)
				.WriteTo.Logger(logger, restrictedToMinimumLevel: LogEventLevel.Verbose)
				.CreateLogger();
		}
	}
}
