/*
 * Creates telemetry jobs that all share one logger and one sender. Metric producers get a buffered
 * job that sends at the frequency passed to the constructor. Event producers get either a one-time
 * job or a direct event job, and both of these are bounded by the fixed maximum wait constant
 * rather than by that frequency.
 */
using System;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Jobs;
using Serilog;

namespace Relativity.TransferApi.Core.Telemetry
{
	internal class TelemetryJobFactory : ITelemetryJobFactory
	{
		private readonly ILogger _logger;
		private readonly ITelemetrySender _telemetrySender;
		/// <summary>
		/// Used only by buffered metric jobs; the event jobs ignore it.
		/// </summary>
		private readonly TimeSpan _sendMetricsFrequency;

		public TelemetryJobFactory(ILogger logger, ITelemetrySender telemetrySender, TimeSpan frequency)
		{
			_logger = logger;
			_telemetrySender = telemetrySender;
			_sendMetricsFrequency = frequency;
		}

		public ITelemetryJob CreateDefault(IMetricProducer metricProducer)
		{
			return new BufferedTelemetryJob(_logger, _telemetrySender, metricProducer, _sendMetricsFrequency);
		}

		public ITelemetryJob CreateOneTime(IEventProducer eventProducer)
		{
			return new OneTimeTelemetryJob(_logger, _telemetrySender, eventProducer, TelemetryConstants.MAX_WAIT_ON_TELEMETRY_ACTION);
		}

		public ITelemetryJob CreateDirectEventJob(IEventProducer eventProducer)
		{
			return new DirectEventTelemetryJob(_logger, _telemetrySender, eventProducer, TelemetryConstants.MAX_WAIT_ON_TELEMETRY_ACTION);
		}
	}
}
