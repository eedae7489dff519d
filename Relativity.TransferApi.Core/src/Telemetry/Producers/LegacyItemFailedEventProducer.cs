/*
 * Filters a stream of transfer element states down to those carrying an exception and wraps each
 * one in a legacy item-failed event for the legacy telemetry pipeline.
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
	/// This is workaround for reporting failing items reasons to legacy telemetry
	/// </summary>
	[Obsolete("This is workaround for reporting failing items reasons to legacy telemetry")]
	internal class LegacyItemFailedEventProducer : EventProducerBase, ILegacyEventProducer
	{
		public LegacyItemFailedEventProducer(IObservable<TransferElementState> observable)
		{
			// The stream is not subscribed here. Successful states produce nothing, and each
			// failed state produces exactly one event.
			EventProducer = observable.Where(x => x.Exception != null).Select(x => new LegacyItemFailedEvent(x));
		}

		public override IObservable<ITelemetryEvent> EventProducer { get; }
	}
}
