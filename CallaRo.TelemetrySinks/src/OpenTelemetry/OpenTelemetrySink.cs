/*
 * Telemetry sink that sends events through the event sender and leaves metrics to the
 * OpenTelemetry meter provider built at construction. Send failures are logged as warnings with
 * the event name and never rethrown, and a failed metric setup only turns metrics off. Dispose
 * releases the meter provider, if one was built, then the event sender.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using OpenTelemetry.Metrics;
using CallaRo.Core.Logging;
using Relativity.TransferApi.Interfaces.Telemetry;
using ILogger = Serilog.ILogger;

namespace CallaRo.TelemetrySinks.OpenTelemetry
{
	internal sealed class OpenTelemetrySink : ITelemetrySink
	{
		private readonly OpenTelemetryConfiguration _configuration;
		private readonly IOpenTelemetryEventSender _eventSender;
		private readonly ILogger _logger;

		/// <summary>
		/// Stays null when hooking up the metric exporter fails, which Dispose tolerates.
		/// </summary>
		private MeterProvider _metricExporter;

		public OpenTelemetrySink(IOpenTelemetryEventSender eventSender, ILogger logger,
			OpenTelemetryConfiguration configuration)
		{
			_eventSender = eventSender;
			_configuration = configuration;
			_logger = logger;

			HookUpMetricExporter();

			_logger.Information("OpenTelemetrySink initialized.");
		}

		public Task SendEventAsync(ITelemetryEvent telemetryEvent)
		{
			try
			{
				_eventSender.Send(telemetryEvent);
			}
			catch (Exception e)
			{
				_logger
					.ForContext(LoggerProperty.TelemetryName, telemetryEvent.Name)
					.Warning(e, "Failed to send telemetry event.");
			}
			
			return Task.CompletedTask;
		}

		/// <summary>
		/// The metrics argument is not read.
		/// </summary>
		public Task SendMetricsAsync(IEnumerable<ITelemetryMetric> metrics)
		{
			// Metric collection will be done automatically by underlying Open Telemetry framework
			return Task.CompletedTask;
		}

		public void Dispose()
		{
			_metricExporter?.Dispose();
			_eventSender.Dispose();
		}

		private void HookUpMetricExporter()
		{
			try
			{
				_metricExporter = OpenTelemetryExporterFactory.CreateMetricExporter(_configuration);
				// This Debug message is dropped when the logger comes from the sink factory, whose
				// wrapper passes only Information and above.
				_logger.Debug("Open Telemetry metric exporter hooked up.");
			}
			catch (Exception e)
			{
				_logger.Warning(e, "Failed to hook up the Open Telemetry metric exporter. Metrics will not be collected.");
			}
		}
	}
}
