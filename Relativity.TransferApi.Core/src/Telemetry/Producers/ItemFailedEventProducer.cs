/*
 * Turns a stream of transfer element states into item-failed telemetry events, keeping only the
 * states that hold an exception.
 */
using System;
using System.Reactive.Linq;
using Relativity.TransferApi.Core.Telemetry.Events;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry.Producers
{
    internal class ItemFailedEventProducer : EventProducerBase
    {
        public ItemFailedEventProducer(IObservable<TransferElementState> failedTransferElement)
        {
            // States with a null Exception are dropped, so a stream of only successful items
            // yields no events.
            this.EventProducer = failedTransferElement.Where(x => x.Exception != null).Select(x => new ItemFailedEvent(x));
        }

        public override IObservable<ITelemetryEvent> EventProducer { get; }
    }
}
