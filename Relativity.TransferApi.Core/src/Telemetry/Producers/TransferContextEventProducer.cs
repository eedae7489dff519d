using System;
using System.Reactive.Linq;
using Relativity.TransferApi.Core.Telemetry.Events;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry.Producers
{
    /// <summary>
    /// Responsible for producing <see cref="TransferContextEvent"/> object.
    /// </summary>
    internal class TransferContextEventProducer : EventProducerBase
    {
        /// <summary>
        /// Creates new instance of this event producer.
        /// </summary>
        /// <param name="correlationId">Unique transfer activity identity.</param>
        /// <param name="timestamp">Event timestamp time.</param>
        /// <param name="context">Context information.</param>
        public TransferContextEventProducer(Guid correlationId, DateTime timestamp, TransferContext context)
        {
            // Emits one event stamped with the given correlation ID and timestamp, then completes.
            EventProducer = Observable.Return(new TransferContextEvent(correlationId, timestamp, context));
        }

        public override IObservable<ITelemetryEvent> EventProducer { get; }
    }
}
