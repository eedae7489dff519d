/*
 * Fans each batch of metrics and each event out to every sink in the repository, in the order
 * GetAll returns them. Each send is awaited before the next sink starts. A sink that throws is
 * logged with its concrete type and skipped, so a broken sink neither stops delivery to later
 * sinks nor passes the exception back to the caller.
 */
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Logging;
using Serilog;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Telemetry
{
	internal class TelemetrySender : ITelemetrySender
	{
		private readonly ILogger _logger;
		private readonly IRepository<TransferApi.Interfaces.Telemetry.ITelemetrySink> _sinksRepository;

		public TelemetrySender(ILogger logger, IRepository<TransferApi.Interfaces.Telemetry.ITelemetrySink> sinksRepository)
		{
			_logger = logger;
			_sinksRepository = sinksRepository;
		}

		public async Task SendMetricsAsync(IEnumerable<TransferApi.Interfaces.Telemetry.ITelemetryMetric> metrics)
		{
			// Materializing once means a lazy sequence is enumerated a single time instead of once
			// per sink, and every sink receives the same list.
			List<TransferApi.Interfaces.Telemetry.ITelemetryMetric> metricsAsList = metrics.ToList();

			foreach (TransferApi.Interfaces.Telemetry.ITelemetrySink telemetrySink in _sinksRepository.GetAll())
			{
				try
				{
					await telemetrySink.SendMetricsAsync(metricsAsList).ConfigureAwait(false);
				}
				catch (System.Exception ex)
				{
					// Tagging the log entry with the sink's runtime type shows which of several
					// sinks failed.
					_logger.ForContext(LoggerProperty.SinkType, telemetrySink.GetType())
						.Error(ex, "Sink failed to send metrics.");
				}
			}
		}

		public async Task SendEventAsync(TransferApi.Interfaces.Telemetry.ITelemetryEvent telemetryEvent)
		{
			foreach (TransferApi.Interfaces.Telemetry.ITelemetrySink telemetrySink in _sinksRepository.GetAll())
			{
				try
				{
					await telemetrySink.SendEventAsync(telemetryEvent).ConfigureAwait(false);
				}
				catch (System.Exception ex)
				{
					_logger.ForContext(LoggerProperty.SinkType, telemetrySink.GetType())
						.Error(ex, "Sink failed to send an event.");
				}
			}
		}
	}
}
