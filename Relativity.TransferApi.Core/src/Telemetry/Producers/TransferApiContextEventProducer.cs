/*
 * Wraps the Transfer API context, its correlation ID and timestamp, into one telemetry event
 * delivered through a single-item observable.
 */
using System;
using System.Reactive.Linq;
using Relativity.TransferApi.Core.Telemetry.Events;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry.Producers
{
    /// <summary>
    /// Responsible for producing <see cref="TransferApiContextEvent"/> object.
    /// </summary>
    internal class TransferApiContextEventProducer : EventProducerBase
    {
        public TransferApiContextEventProducer(Guid correlationId, DateTime timestamp, TransferApiContext transferApiContext)
        {
            // The event is built once here, and every subscriber receives this same instance
            // before the stream completes.
            EventProducer = Observable.Return(new TransferApiContextEvent(correlationId, timestamp, transferApiContext));
        }

        public override IObservable<ITelemetryEvent> EventProducer { get; }
    }
}
