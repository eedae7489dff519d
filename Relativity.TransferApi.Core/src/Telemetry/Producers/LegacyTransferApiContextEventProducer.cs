/*
 * Wraps the Transfer API context, with correlation ID and timestamp, into a single legacy
 * telemetry event exposed as an observable.
 */
using System;
using System.Reactive.Linq;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Events;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry.Producers
{
	/// <summary>
	/// Responsible for producing <see cref="LegacyTransferApiContextEvent"/> object.
	/// </summary>
	[Obsolete("Legacy telemetry uses attribute names non-compliant with GarmeVex schema and shouldn't be used." +
		"Use class with no 'Legacy' prefix instead. For more information see REL-690695.")]
	internal class LegacyTransferApiContextEventProducer : EventProducerBase, ILegacyEventProducer
	{
		public LegacyTransferApiContextEventProducer(Guid correlationId, DateTime timestamp, TransferApiContext transferApiContext)
		{
			// Observable.Return emits this one prebuilt event to each subscriber and then
			// completes. The event is created once, in the constructor, so every subscriber sees
			// the same instance.
			EventProducer = Observable.Return(new LegacyTransferApiContextEvent(correlationId, timestamp, transferApiContext));
		}

		public override IObservable<ITelemetryEvent> EventProducer { get; }
	}
}
