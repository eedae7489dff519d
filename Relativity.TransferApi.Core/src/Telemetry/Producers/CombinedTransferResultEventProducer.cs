/*
 * Merges the single events of several producers into one combined event for a transfer. The
 * constructor rejects a null list or null entries. It then builds an observable that keeps only
 * producers emitting within the wait limit and combines their latest events. Each combination must
 * share one correlation id and have unique dimension keys. Its dimensions, minus four shared keys,
 * are merged into one event stamped with the constructor's timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Events;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry.Producers
{
	/// <inheritdoc cref="EventProducerBase" />
	internal class CombinedTransferResultEventProducer : EventProducerBase
	{
		/// <summary>
		/// Stamped on every combined event, rather than the time the events arrive.
		/// </summary>
		private readonly DateTime _timestamp;
		private readonly TimeSpan _maxWaitForEvents;

		public CombinedTransferResultEventProducer(IList<IEventProducer> combinedEventProducers, DateTime timestamp,
			TimeSpan maxWaitForEvents)
		{
			_timestamp = timestamp;
			_maxWaitForEvents = maxWaitForEvents;
			ValidateEventProducers(combinedEventProducers);
			EventProducer = GetCombinedObservable(combinedEventProducers);
		}

		public override IObservable<ITelemetryEvent> EventProducer { get; }

		/// <summary>
		/// Producers that stay silent past the limit are dropped so they cannot hold CombineLatest
		/// back from emitting; the rest are wrapped with the same timeout.
		/// </summary>
		private IObservable<ITelemetryEvent> GetCombinedObservable(IEnumerable<IEventProducer> combinedEvents) =>
			Observable
				.CombineLatest(
					combinedEvents
						.Where(ProducerProducesEventInTime)
						.Select(ProducerInTime),
					CreateCombinedEvent);

		private ITelemetryEvent CreateCombinedEvent(IList<ITelemetryEvent> telemetryEvents)
		{
			ValidateEvents(telemetryEvents);
			var mergedCombinedDimensions =
				MergeDimensions(telemetryEvents)
					.ToDictionary(x => x.Key, x => x.Value);

			// The validation above ensures every event shares this correlation id.
			return new CombinedTransferResultEvent(telemetryEvents.First().CorrelationId, _timestamp,
				mergedCombinedDimensions);
		}

		private static void ValidateEventProducers(IList<IEventProducer> combinedEventProducers)
		{
			if (combinedEventProducers == null || combinedEventProducers.Any(x => x == null))
			{
				throw new ArgumentNullException(nameof(combinedEventProducers));
			}
		}

		private static void ValidateEvents(IList<ITelemetryEvent> telemetryEvents)
		{
			if (!telemetryEvents.Any())
			{
				return;
			}

			if (telemetryEvents
				    .Select(x => x.CorrelationId)
				    .Distinct()
				    .Count() != 1)
			{
				throw new ArgumentException("Not all events originate from the same transfer!");
			}

			// Uniqueness is checked after the shared keys are excluded, so ToDictionary in
			// CreateCombinedEvent cannot hit a duplicate key: two events both carrying job.id
			// pass, two both carrying Status throw.
			if (MergeDimensions(telemetryEvents)
				    .Select(x => x.Key)
				    .Distinct()
				    .Count() != MergeDimensions(telemetryEvents).Count())
			{
				throw new ArgumentException("Not all events' dimensions are unique!");
			}
		}

		private static IEnumerable<KeyValuePair<string, object>> MergeDimensions(
			IList<ITelemetryEvent> telemetryEvents) =>
			telemetryEvents
				.Select(x => x.Dimensions)
				.SelectMany(dict => dict)
				.Where(x => x.Key != "UtcTimestamp" && x.Key != "CorrelationID" && x.Key != "job.id" &&
				            x.Key != "service.name");

		private IObservable<ITelemetryEvent> ProducerInTime(IEventProducer x) =>
			x.EventProducer
				.Timeout(_maxWaitForEvents);

		/// <summary>
		/// Blocks for up to the wait limit per producer. Returns false on timeout or when the
		/// sequence completes without any event; other errors propagate.
		/// </summary>
		private bool ProducerProducesEventInTime(IEventProducer x)
		{
			try
			{
				return x.EventProducer
					.Timeout(_maxWaitForEvents)
					.Any()
					.Wait();
			}
			catch (TimeoutException)
			{
				return false;
			}
		}
	}
}
