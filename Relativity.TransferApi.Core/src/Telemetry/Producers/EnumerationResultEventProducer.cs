/*
 * Builds an enumeration result event from the first transfer statistics, the first enumeration
 * result that has values, and the dataset size buckets.
 */
using System;
using System.Reactive.Linq;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Telemetry.Events.ProgressReporting;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry.Producers
{
	/// <inheritdoc cref="EventProducerBase" />
	internal class EnumerationResultEventProducer : EventProducerBase
	{
		public EnumerationResultEventProducer(
			IObservable<EnumerationResult> enumerationResultObservable,
			IObservable<TransferStatistics> transferStatisticsObservable,
			IObservable<IBucketsProvider> bucketsObservable,
			ITimeProvider timeProvider)
		{
			IObservable<EnumerationResult> dataSetSizeObservable = enumerationResultObservable
				.Where(x => x != null && x.HasValues);
			IObservable<IBucketsProvider> bucketObservable = bucketsObservable
				.Where(x => x.Buckets != null);

			// Both Take(1) calls cap this pair at a single emission, so later enumeration results
			// are ignored.
			IObservable<(TransferStatistics, EnumerationResult)> enumerationReport =
				transferStatisticsObservable.Take(1)
					.CombineLatest(dataSetSizeObservable, (statistics, enumeration) => (statistics, enumeration))
					.Take(1);

			// Bucket providers are not limited, so each provider with buckets, once the pair
			// exists, yields another event with a fresh timestamp.
			EventProducer = enumerationReport.CombineLatest(bucketObservable,
				(combined, dataSetBuckets) =>
					new EnumerationResultEvent(combined.Item1.CorrelationId,
						timeProvider.UtcNow, combined.Item2,
						dataSetBuckets.Buckets));
		}

		public override IObservable<ITelemetryEvent> EventProducer { get; }
	}
}
