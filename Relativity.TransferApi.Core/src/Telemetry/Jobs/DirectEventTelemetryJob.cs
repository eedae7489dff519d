namespace Relativity.TransferApi.Core.Telemetry.Jobs
{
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

	using ILogger = Serilog.ILogger;

	/// <summary>
	/// The type of job that is capable of sending telemetry data that are already produced. Telemetry event is being sent immediately once they are produced by the producer and job ensures that all sendings will be completed before shutting down.
	///
	/// Example of use:
	/// - creating a job that will send information about Relativity instance to Seq telemetry sink.
	/// </summary>
	internal class DirectEventTelemetryJob : ITelemetryJob
	{
		private readonly ILogger _logger;
		private readonly IEventProducer _eventProducer;
		private readonly ITelemetrySender _telemetrySender;
		private readonly TimeSpan _timeoutOnStop;
		/// <summary>
		/// Set after each send finishes and reset when the next event arrives, so a stop waits
		/// for a send in flight.
		/// </summary>
		private readonly AsyncManualResetEvent _resetEvent = new AsyncManualResetEvent(false);
		private IDisposable _subscription;
		/// <summary>
		/// Set when an event arrives and cleared when its send ends; stop uses it to decide whether
		/// to wait.
		/// </summary>
		private bool _isProcessingEvent;

		/// <summary>
		/// Initializes a new instance of the <see cref="DirectEventTelemetryJob"/> class.
		/// </summary>
		/// <param name="logger">Logger.</param>
		/// <param name="telemetrySender">The sender that is used to upload telemetry from <paramref name="eventProducer"/>.</param>
		/// <param name="eventProducer">Telemetry event producer e.g. ApplicationInstanceEventProducer.</param>
		/// <param name="timeoutOnStop">Timeout on stopping instance of the job. The job will force shut down if it takes too long to stop.</param>
		public DirectEventTelemetryJob(ILogger logger, ITelemetrySender telemetrySender, IEventProducer eventProducer, TimeSpan timeoutOnStop)
		{
			_logger = logger;
			_telemetrySender = telemetrySender;
			_eventProducer = eventProducer;
			_timeoutOnStop = timeoutOnStop;
		}

		public void Start()
		{
			// The flag is raised before the send starts, so a stop that arrives during a send
			// waits for it.
			_subscription = _eventProducer.EventProducer
				.Do(_ =>
				{
					_resetEvent.Reset();
					_isProcessingEvent = true;
				})
				.SubscribeAsync(SendEventAsync, OnEventSubscriptionError);

			_logger.ForContext(LoggerProperty.Type, _eventProducer.GetType())
				.Verbose("Event telemetry job has started.");
		}

		public async Task StopAsync()
		{
			await MeasureAsync(InternalStopAsync).ConfigureAwait(false);
		}

		private async Task InternalStopAsync()
		{
			try
			{
				// Waits only while a send is in progress; with nothing in flight, the subscription
				// is disposed at once.
				if (_isProcessingEvent)
				{
					await WaitForSendAsync().ConfigureAwait(false);
				}

				// Skipped when the wait times out, because the cancellation jumps to the catch and
				// leaves the subscription alive.
				_subscription.Dispose();

				_logger.ForContext(LoggerProperty.TelemetryName, _eventProducer.Name)
					.Verbose("Direct event telemetry job has been stopped.");
			}
			catch (OperationCanceledException ex)
			{
				_logger.ForContext(LoggerProperty.TelemetryName, _eventProducer.Name)
					.ForContext(LoggerProperty.Timeout, _timeoutOnStop)
					.Warning(ex, $"Direct event telemetry job failed to stop in time ({_timeoutOnStop.TotalSeconds}s timeout), telemetry result could not be sent.");
			}
			catch (Exception ex)
			{
				_logger.ForContext(LoggerProperty.TelemetryName, _eventProducer.Name)
					.Error(ex, "Direct event telemetry job failed during shutdown.");
			}
		}

		/// <summary>
		/// Send errors are logged and swallowed. The finally block always releases any waiting stop
		/// and clears the in-progress flag.
		/// </summary>
		private async Task<Unit> SendEventAsync(ITelemetryEvent eventValue)
		{
			try
			{
				await _telemetrySender.SendEventAsync(eventValue).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				_logger.ForContext(LoggerProperty.Type, _eventProducer.GetType())
					.Error(ex, "Job could not send events.");
			}
			finally
			{
				_resetEvent.Set();
				_isProcessingEvent = false;
			}

			return Unit.Default;
		}

		private async Task WaitForSendAsync()
		{
			// Disposing the token source after the wait keeps its timer from outliving the stop.
			using var cts = new CancellationTokenSource(_timeoutOnStop);
			await _resetEvent.WaitAsync(cts.Token).ConfigureAwait(false);
		}

		private void OnEventSubscriptionError(Exception ex)
		{
			_logger.ForContext(LoggerProperty.Type, _eventProducer.GetType())
				.Error(ex, "Subscription to event producer has failed. The job cannot continue sending telemetry results.");
		}

		/// <summary>
		/// Logs the stop duration only when it rounds to at least one second, for example 0.4s
		/// gives 0 and is not logged, while 1.6s gives 2.
		/// </summary>
		private async Task MeasureAsync(Func<Task> task)
		{
			var stopWatch = Stopwatch.StartNew();
			await task().ConfigureAwait(false);
			stopWatch.Stop();
			var seconds = Math.Round(stopWatch.Elapsed.TotalSeconds);
			if (seconds > 0)
			{
				_logger.ForContext(LoggerProperty.TelemetryName, _eventProducer.Name)
					.Information($"Direct event telemetry job stopping took {seconds} seconds.");
			}
		}
	}
}
