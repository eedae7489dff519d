/*
 * Builds the legacy Relativity-context event for a transfer as a stream of at most one item. An
 * empty context yields a stream that completes with no item.
 */
using System;
using System.Reactive.Linq;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Events;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry.Producers
{
	/// <summary>
	/// Responsible for producing <see cref="LegacyRelativityContextEvent"/> object.
	/// </summary>
	[Obsolete("Legacy telemetry uses attribute names non-compliant with GarmeVex schema and shouldn't be used." +
		"Use class with no 'Legacy' prefix instead. For more information see REL-690695.")]
	internal class LegacyRelativityContextEventProducer : EventProducerBase, ILegacyEventProducer
	{
		/// <summary>
		/// Creates new instance of this event producer.
		/// </summary>
		/// <param name="relativityContext">Context with Relativity information.</param>
		public LegacyRelativityContextEventProducer(Guid correlationId, DateTime timestamp, RelativityContext relativityContext)
		{
			// The combined producer's Any check drops the empty case, so no dimensions from an
			// empty context reach the combined event.
			EventProducer = relativityContext.IsEmpty
								? Observable.Empty<LegacyRelativityContextEvent>()
								: Observable.Return(new LegacyRelativityContextEvent(correlationId, timestamp, relativityContext));
		}

		public override IObservable<ITelemetryEvent> EventProducer { get; }
	}
}
