/*
 * Emits a single event from the first transfer statistics snapshot that carries a total item
 * count, then completes.
 */
using System;
using System.Reactive.Linq;

using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Events.ProgressReporting;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Core.Telemetry.Producers.ProgressReporting
{
	internal class TotalRequestedItemsTransferStatisticsEventProducer : EventProducerBase
	{
		public TotalRequestedItemsTransferStatisticsEventProducer(IObservable<TransferStatistics> observable)
		{
			// Filtering before Take(1) lets snapshots without a total pass by, so the one event
			// comes from the first snapshot that does have a total.
			this.EventProducer = observable.Where(ts => ts.TotalItems.HasValue)
											.Take(1)
											.Select(ts => new TotalRequestedItemsTransferStatisticsEvent(ts));
		}

		public override IObservable<Relativity.TransferApi.Interfaces.Telemetry.ITelemetryEvent> EventProducer { get; }
	}
}
