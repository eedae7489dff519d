/*
 * Telemetry sink that hands each metric to a metric observer and drops events. Metrics are
 * observed one at a time in order; a failure on one metric is logged as a warning with its name
 * and correlation id, and the loop goes on with the next. Disposing the sink disposes the
 * observer.
 */
using Relativity.TransferApi.Core.Interfaces.Telemetry.Metrics.Export;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Interfaces.Telemetry;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Telemetry
{
	internal class OpenTelemetryMetricTransformer : ITelemetrySink, IDisposable
	{
		private readonly ILogger _logger;
		private readonly ITelemetryMetricObserver _metricObserver;

		public OpenTelemetryMetricTransformer(ITelemetryMetricObserver metricObserver, ILogger logger)
		{
			_metricObserver = metricObserver;
			_logger = logger;
			_logger.Debug("Open Telemetry metrics transformer initialized.");
		}

		/// <summary>
		/// Events are not forwarded; the returned task is already complete.
		/// </summary>
		public Task SendEventAsync(ITelemetryEvent telemetryEvent)
		{
			return Task.CompletedTask;
		}

		public async Task SendMetricsAsync(IEnumerable<ITelemetryMetric> metrics)
		{
			foreach (ITelemetryMetric metric in metrics)
			{
				try
				{
					// ConfigureAwait(false) lets each continuation run without returning to the
					// caller's context.
					await _metricObserver.ObserveAsync(metric).ConfigureAwait(false);
				}
				catch (Exception e)
				{
					_logger.ForContext(LoggerProperty.TelemetryName, metric.Name, false)
						.ForContext(LoggerProperty.CorrelationId, metric.CorrelationId, false)
						.Warning(e, "Failed to transform the metric to OpenTelemetry standard.");
				}
			}
		}

		public void Dispose()
		{
			_metricObserver?.Dispose();
		}
	}
}
