/*
 * Emits at most one event with the number of empty directories requested, and only once
 * enumeration has finished. The enumeration stream is reduced to its last result that has values.
 * That result is paired with the first transfer statistics snapshot. The event takes that
 * snapshot's correlation id and the time provider's clock at the moment of pairing.
 */
using System;
using System.Reactive.Linq;

using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Telemetry.Events.ProgressReporting;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Core.Telemetry.Producers.ProgressReporting
{
	internal class TotalRequestedEmptyDirectoriesStatisticsEventProducer : EventProducerBase
	{
		public TotalRequestedEmptyDirectoriesStatisticsEventProducer(IObservable<EnumerationResult> enumerationResultObservable, IObservable<TransferStatistics> transferStatisticsObservable, ITimeProvider timeProvider)
		{
			// LastOrDefaultAsync yields only when the enumeration stream completes. It gives null
			// when no result was non-null with values, so an enumeration that never completes
			// means no event.
			IObservable<EnumerationResult> hasAtLeastOneValue = enumerationResultObservable.LastOrDefaultAsync(x => x != null && x.HasValues);

			// The time is read inside the combiner, so it records when both inputs were present,
			// not the snapshot's own timestamp.
			var pairs = transferStatisticsObservable
				.Take(1)
				.CombineLatest(hasAtLeastOneValue, (transferStatistics, enumerationResult) => new
				{
					transferStatistics.CorrelationId,
					TimeProvider = timeProvider.UtcNow,
					TotalRequestedEmptyDirectories = enumerationResult?.TotalEmptyDirectoriesRequested
				});

			// A null count, which comes from no qualifying enumeration result, ends the stream
			// without an event.
			EventProducer = pairs.Take(1)
				.Where(x => x.TotalRequestedEmptyDirectories.HasValue)
				.Select(x => new TotalRequestedEmptyDirectoriesStatisticsEvent(x.CorrelationId, x.TimeProvider, x.TotalRequestedEmptyDirectories));
		}

		public override IObservable<Relativity.TransferApi.Interfaces.Telemetry.ITelemetryEvent> EventProducer { get; }
	}
}
