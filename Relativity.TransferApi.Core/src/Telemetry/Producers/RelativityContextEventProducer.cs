using System;
using System.Reactive.Linq;
using Relativity.TransferApi.Core.Telemetry.Events;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry.Producers
{
    /// <summary>
    /// Responsible for producing <see cref="RelativityContextEvent"/> object.
    /// </summary>
    internal class RelativityContextEventProducer : EventProducerBase
    {
        /// <summary>
        /// Creates new instance of this event producer.
        /// </summary>
        /// <param name="correlationId">Unique transfer activity identity.</param>
        /// <param name="timestamp">UTC timestamp available.</param>
        /// <param name="relativityContext">Context with Relativity information.</param>
        public RelativityContextEventProducer(Guid correlationId, DateTime timestamp, RelativityContext relativityContext)
        {
            // An empty context produces no event, so downstream consumers see the stream complete
            // without a value.
            EventProducer = relativityContext.IsEmpty
                                ? Observable.Empty<RelativityContextEvent>()
                                : Observable.Return(new RelativityContextEvent(correlationId, timestamp, relativityContext));
        }

        public override IObservable<ITelemetryEvent> EventProducer { get; }
    }
}
