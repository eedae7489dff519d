/*
 * Merges the events of several legacy producers into one combined transfer-result event. The
 * constructor does all the work at once. It validates the producer list and blocks to collect one
 * event from each producer that emits anything. It then checks that all events share one
 * correlation ID and that their dimensions don't clash, and builds a dictionary of the merged
 * dimensions. The result is exposed as a one-item observable stamped with the given timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Events;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry.Producers
{
	/// <summary>
	/// Produces combined artificial event containing other events' dimensions.
	/// Every combined event producer must be from same transfer operation!
	/// </summary>
	[Obsolete("Legacy telemetry uses attribute names non-compliant with GarmeVex schema and shouldn't be used." +
		"Use class with no 'Legacy' prefix instead. For more information see REL-690695.")]
	internal class LegacyCombinedTransferResultEventProducer : EventProducerBase, ILegacyEventProducer
	{
		public LegacyCombinedTransferResultEventProducer(IList<ILegacyEventProducer> combinedEventProducers, DateTime timestamp)
		{
			ValidateEventProducers(combinedEventProducers);

			List<ITelemetryEvent> events = GetEvents(combinedEventProducers);
			ValidateEvents(events);

			// ValidateEvents has already rejected an empty list, because zero distinct correlation
			// IDs is not one, so First always finds an element here.
			ITelemetryEvent @event = events.First(); // it's just to retrieve correlation ID
			// ToDictionary cannot hit a duplicate key, since ValidateEvents threw if any key
			// repeated.
			Dictionary<string, object> dimensions = MergeDimensions(events).ToDictionary(x => x.Key, x => x.Value);

			var combinedEvent = new LegacyCombinedTransferResultEvent(@event.CorrelationId, timestamp, dimensions);

			EventProducer = Observable.Return(combinedEvent);
		}

		public override IObservable<ITelemetryEvent> EventProducer { get; }

		private static List<ITelemetryEvent> GetEvents(IEnumerable<IEventProducer> combinedEvents)
		{
			// Each producer is subscribed to twice. Any filters out empty ones, such as a context
			// producer built from an empty context, and ToTask yields the sequence's last element.
			// Result blocks until each sequence completes.
			return combinedEvents
				.Where(x => x.EventProducer.Any().ToTask().Result)
				.Select(x => x.EventProducer.ToTask().Result)
				.ToList();
		}

		private static void ValidateEventProducers(IList<ILegacyEventProducer> combinedEventProducers)
		{
			// Checked before GetEvents, which reads EventProducer on every item.
			if (combinedEventProducers == null || combinedEventProducers.Any(x => x == null))
			{
				throw new ArgumentNullException(nameof(combinedEventProducers));
			}
		}

		private static void ValidateEvents(IList<ITelemetryEvent> telemetryEvents)
		{
			// For example, events with IDs A, A and B give two distinct IDs and throw, and an
			// empty list gives zero and throws too.
			if (telemetryEvents.Select(x => x.CorrelationId).Distinct().Count() != 1)
			{
				throw new ArgumentException("Not all events originate from the same transfer!");
			}

			// MergeDimensions is lazy and is enumerated twice here. If key "x" appears in two
			// events, there is 1 distinct key against 2 pairs, so this throws.
			if (MergeDimensions(telemetryEvents).Select(x => x.Key).Distinct().Count() != MergeDimensions(telemetryEvents).Count())
			{
				throw new ArgumentException("Not all events' dimensions are unique!");
			}
		}

		private static IEnumerable<KeyValuePair<string, object>> MergeDimensions(IEnumerable<ITelemetryEvent> telemetryEvents)
		{
			// These four keys are shared by every event of a transfer and would collide. The
			// combined event gets its own timestamp and correlation ID instead.
			return telemetryEvents
				.Select(x => x.Dimensions)
				.SelectMany(dict => dict)
				.Where(x => x.Key != "UtcTimestamp" && x.Key != "CorrelationID" && x.Key != "job.id" && x.Key != "service.name");
		}
	}
}
