using System;
using System.Reactive.Linq;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Events;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry.Producers
{
	/// <summary>
	/// Responsible for producing <see cref="LegacyTransferContextEvent"/> object.
	/// </summary>
	[Obsolete("Legacy telemetry uses attribute names non-compliant with GarmeVex schema and shouldn't be used." +
		"Use class with no 'Legacy' prefix instead. For more information see REL-690695.")]
	internal class LegacyTransferContextEventProducer : EventProducerBase, ILegacyEventProducer
	{
		/// <summary>
		/// Creates new instance of this event producer.
		/// </summary>
		/// <param name="correlationId">Unique transfer activity identity.</param>
		/// <param name="timestamp">Event timestamp time.</param>
		/// <param name="context">Context information.</param>
		public LegacyTransferContextEventProducer(Guid correlationId, DateTime timestamp, TransferContext context)
		{
			// One event then completion; the correlation ID given here must match the other
			// producers' when they are combined.
			EventProducer = Observable.Return(new LegacyTransferContextEvent(correlationId, timestamp, context));
		}

		public override IObservable<ITelemetryEvent> EventProducer { get; }
	}
}
