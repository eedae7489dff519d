/*
 * Builds a polling stream of metrics from a performance counter. When the counter is not available
 * on the system, the stream completes at once with no items. Otherwise a timer ticks at the given
 * frequency, and on each tick the counter's activity is checked. The metric factory runs for every
 * tick while the counter is active. The first inactive tick ends the stream. When no scheduler is
 * given, the Rx default scheduling is used for both the timer and the empty stream.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Interfaces.Telemetry;

using Serilog;

namespace Relativity.TransferApi.Core.Telemetry.Metrics
{
	internal static class MetricProducerObservableCreator
	{
		public static IObservable<T> Create<T>(
			IPerformanceCounter counter,
			TimeSpan metricRetrievalFrequency,
			Func<T> metricCreator,
			Func<bool> stopped,
			ILogger logger,
			IScheduler scheduler = null) where T : ITelemetryMetric
		{
			if (!counter.IsAvailableOnSystem)
			{
				return Empty<T>(scheduler);
			}

			return Interval(metricRetrievalFrequency, scheduler)
				.TakeWhile(
					_ =>
					{
						bool isActive = counter.IsActive;

						// Once a stop has been requested, an inactive counter is expected, so the
						// warning is logged only when no stop is pending.
						if (!isActive && !stopped.Invoke())
						{
							logger.Warning($"Counter {counter.Name} is not active");
						}

						// Returning false completes the stream, so one inactive reading ends
						// polling for good.
						return isActive;
					})
				.Select(l => metricCreator.Invoke());
		}

		private static IObservable<long> Interval(TimeSpan metricRetrievalFrequency, IScheduler scheduler)
		{
			if (scheduler != null)
			{
				return Observable.Interval(metricRetrievalFrequency, scheduler);
			}

			return Observable.Interval(metricRetrievalFrequency);
		}

		private static IObservable<T> Empty<T>(IScheduler scheduler)
		{
			if (scheduler != null)
			{
				return Observable.Empty<T>(scheduler);
			}

			return Observable.Empty<T>();
		}
	}
}
