/*
 * Emits a single event, taken from the first transfer statistics snapshot that carries a total
 * byte count, and then completes.
 */
using System;
using System.Reactive.Linq;

using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Events.ProgressReporting;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Core.Telemetry.Producers.ProgressReporting
{
	internal class TotalRequestedBytesTransferStatisticsEventProducer : EventProducerBase
	{
		public TotalRequestedBytesTransferStatisticsEventProducer(IObservable<TransferStatistics> observable)
		{
			// Where runs before Take(1), so early snapshots without a total are skipped instead of
			// ending the stream with no event.
			this.EventProducer = observable.Where(ts => ts.TotalBytes.HasValue)
											.Take(1)
											.Select(ts => new TotalRequestedBytesTransferStatisticsEvent(ts));
		}

		public override IObservable<Relativity.TransferApi.Interfaces.Telemetry.ITelemetryEvent> EventProducer { get; }
	}
}
