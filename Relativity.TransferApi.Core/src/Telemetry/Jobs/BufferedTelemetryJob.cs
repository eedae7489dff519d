namespace Relativity.TransferApi.Core.Telemetry.Jobs
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reactive;
	using System.Reactive.Concurrency;
	using System.Reactive.Linq;
	using System.Threading.Tasks;

	using Relativity.TransferApi.Core.Extensions;
	using Relativity.TransferApi.Core.Interfaces.Telemetry;
	using Relativity.TransferApi.Core.Logging;
	using Relativity.TransferApi.Interfaces.Telemetry;

	using ILogger = Serilog.ILogger;

	/// <summary>
	/// The type of job that collects metrics from the metric producer into buffers and sends every non-empty buffer once per given period.
	/// </summary>
	internal class BufferedTelemetryJob : ITelemetryJob
	{
		/// <summary>
		/// Width of each buffer window; one batch is sent per window.
		/// </summary>
		private readonly TimeSpan _frequency;
		private readonly ILogger _logger;
		private readonly IMetricProducer _metricProducer;
		private readonly ITelemetrySender _telemetrySender;
		private IDisposable _subscription;
		/// <summary>
		/// When null, the timer runs on the default scheduler.
		/// </summary>
		private readonly IScheduler _scheduler;

		/// <summary>
		/// Initializes a new instance of the <see cref="BufferedTelemetryJob"/> class.
		/// </summary>
		/// <param name="logger">Logger.</param>
		/// <param name="telemetrySender">The sender that is used to upload metrics from <paramref name="metricProducer"/>.</param>
		/// <param name="metricProducer">Telemetry metric producer.</param>
		/// <param name="frequency">The period of a single buffer.</param>
		/// <param name="scheduler">Optional scheduler that runs the buffering timer.</param>
		public BufferedTelemetryJob(ILogger logger, ITelemetrySender telemetrySender, IMetricProducer metricProducer, TimeSpan frequency, IScheduler scheduler = null)
		{
			_logger = logger;
			_telemetrySender = telemetrySender;
			_metricProducer = metricProducer;
			_frequency = frequency;
			_scheduler = scheduler;
		}

		public void Start()
		{
			if (_scheduler != null)
			{
				// Buffers collect metrics for each window, and empty windows are dropped so that
				// nothing is sent while the producer is idle.
				_subscription = _metricProducer.MetricProducer
					.Buffer(_frequency, _scheduler)
					.Where(x => x.Any())
					.SubscribeAsync(SendMetricsAsync, OnMetricSubscriptionError);
			}
			else
			{
				_subscription = _metricProducer.MetricProducer
					.Buffer(_frequency)
					.Where(x => x.Any())
					.SubscribeAsync(SendMetricsAsync, OnMetricSubscriptionError);
			}

			_logger.ForContext(LoggerProperty.Type, _metricProducer.GetType())
				.ForContext(LoggerProperty.Frequency, _frequency)
				.Verbose("Buffered telemetry job has started.");
		}

		public Task StopAsync()
		{
			// Disposing drops any partly filled buffer, so metrics from the current window are not
			// sent. Start must run first or this call throws.
			_subscription.Dispose();

			_logger.ForContext(LoggerProperty.Type, _metricProducer.GetType())
				.Verbose("Buffered telemetry job has been stopped.");

			return Task.CompletedTask;
		}

		/// <summary>
		/// Failures are logged and swallowed so that one failed batch does not end the
		/// subscription; later windows are still sent.
		/// </summary>
		private async Task<Unit> SendMetricsAsync(IEnumerable<ITelemetryMetric> metricValues)
		{
			try
			{
				await _telemetrySender.SendMetricsAsync(metricValues).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				_logger.ForContext(LoggerProperty.Type, _metricProducer.GetType())
					.Error(ex, "Job could not send metrics.");
			}

			return Unit.Default;
		}

		/// <summary>
		/// After an error the stream is terminated, and no more batches are sent until Start is
		/// called again.
		/// </summary>
		private void OnMetricSubscriptionError(Exception ex)
		{
			_logger.ForContext(LoggerProperty.Type, _metricProducer.GetType())
				.Error(ex, "Subscription to metric producer has failed. The job cannot continue sending telemetry results.");
		}
	}
}
