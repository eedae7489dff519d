using System;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

using Nito.AsyncEx;

using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Interfaces.Telemetry;

using Serilog;

namespace Relativity.TransferApi.Core.Telemetry.Jobs
{
	/// <summary>
	/// The type of job that is capable of sending singular event coming from event producer only once in a lifetime irrespective of whether job stops first or event producer emits.
	/// It is considered to be an event not a metric.
	///
	/// Example of use:
	/// - creating a job that will send result of the transfer to the telemetry sinks ONCE, when the transfer is completed (this is not a metric as it transfers a singular and aggregated event from where telemetry is being sent).
	/// </summary>
	internal class OneTimeTelemetryJob : ITelemetryJob
	{
		private readonly IEventProducer _eventProducer;
		private readonly ILogger _logger;
		private readonly AsyncManualResetEvent _resetEvent = new AsyncManualResetEvent(false);
		private readonly ITelemetrySender _telemetrySender;
		private readonly TimeSpan _timeoutOnStop;
		/// <summary>
		/// Set as soon as the single event is taken, so a stop that begins during its send waits
		/// for the send to finish.
		/// </summary>
		private bool _eventOccurred;
		private IDisposable _subscription;

		/// <summary>
		/// Initializes a new instance of the <see cref="OneTimeTelemetryJob"/> class.
		/// </summary>
		/// <param name="logger">Logger.</param>
		/// <param name="telemetrySender">The sender that is used to upload telemetry from <paramref name="eventProducer"/>.</param>
		/// <param name="eventProducer">Telemetry event producer e.g. ApplicationInstanceEventProducer.</param>
		/// <param name="timeoutOnStop">Timeout on stopping instance of the job. The job will force shut down if it takes too long to stop.</param>
		public OneTimeTelemetryJob(ILogger logger, ITelemetrySender telemetrySender, IEventProducer eventProducer, TimeSpan timeoutOnStop)
		{
			_logger = logger;
			_telemetrySender = telemetrySender;
			_eventProducer = eventProducer;
			_timeoutOnStop = timeoutOnStop;
		}

		/// <summary>
		/// Used in every log message so the entries of different producers can be told apart.
		/// </summary>
		private string JobName => $"Telemetry Job (based on {_eventProducer.Name})";

		public void Start()
		{
			// Take(1) completes the stream after the first event, so later emissions are ignored.
			_subscription = _eventProducer.EventProducer
				.Take(1)
				.Do(_ =>
				{
					_eventOccurred = true;
				})
				.SubscribeAsync(SendMetricAsync, OnEventSubscriptionError);

			_logger.ForContext(LoggerProperty.TelemetryName, _eventProducer.Name)
				.Verbose(JobName + " has started.");
		}

		public async Task StopAsync()
		{
			await MeasureAsync(InternalStopAsync).ConfigureAwait(false);
		}

		private async Task InternalStopAsync()
		{
			try
			{
				// With no event yet, stop does not wait, and disposing then ensures the event is
				// never sent.
				if (_eventOccurred)
				{
					await WaitForSendAsync().ConfigureAwait(false);
				}

				_subscription.Dispose();

				_logger.ForContext(LoggerProperty.TelemetryName, _eventProducer.Name)
					.Verbose(JobName + " has been stopped.");
			}
			catch (OperationCanceledException ex)
			{
				_logger.ForContext(LoggerProperty.TelemetryName, _eventProducer.Name)
					.ForContext(LoggerProperty.Timeout, _timeoutOnStop)
					.Warning(ex, $"{JobName} failed to stop in time ({_timeoutOnStop.TotalSeconds}s timeout), telemetry result could not be sent.");
			}
			catch (Exception ex)
			{
				_logger.ForContext(LoggerProperty.TelemetryName, _eventProducer.Name)
					.Error(ex, JobName + " failed during shutdown.");
			}
		}

		/// <summary>
		/// Whether the send succeeds or fails, the reset event is set in finally so a waiting stop
		/// is released.
		/// </summary>
		private async Task<Unit> SendMetricAsync(ITelemetryEvent telemetryEvent)
		{
			try
			{
				await _telemetrySender.SendEventAsync(telemetryEvent).ConfigureAwait(false);

				_logger.ForContext(LoggerProperty.TelemetryName, _eventProducer.Name)
					.Debug("Metric " + telemetryEvent.Name + " has been sent.");
			}
			catch (Exception ex)
			{
				_logger.ForContext(LoggerProperty.TelemetryName, _eventProducer.Name)
					.Error(ex, JobName + " could not send a telemetry event.");
			}
			finally
			{
				_resetEvent.Set();
			}

			return Unit.Default;
		}

		private async Task WaitForSendAsync()
		{
			// The wait is cancelled after the stop timeout, which throws
			// OperationCanceledException into InternalStopAsync.
			using var cts = new CancellationTokenSource(_timeoutOnStop);
			await _resetEvent.WaitAsync(cts.Token).ConfigureAwait(false);
		}

		private void OnEventSubscriptionError(Exception ex)
		{
			_logger.ForContext(LoggerProperty.Type, _eventProducer.GetType())
				.ForContext(LoggerProperty.TelemetryName, _eventProducer.Name)
				.Error(ex, "Subscription to event producer has failed. Job cannot continue sending telemetry result.");
		}

		private async Task MeasureAsync(Func<Task> task)
		{
			var stopWatch = Stopwatch.StartNew();
			await task().ConfigureAwait(false);
			stopWatch.Stop();
			var seconds = Math.Round(stopWatch.Elapsed.TotalSeconds);
			if (seconds > 0)
			{
				_logger.ForContext(LoggerProperty.TelemetryName, _eventProducer.Name)
					.Information($"{JobName} stopping took {seconds} seconds.");
			}
		}
	}
}
