/*
 * Turns the final set of dataset size buckets into one fragmentation metric per bucket, emitted
 * once transfer statistics supply a correlation id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Telemetry.Metrics;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry.Producers
{
	internal class DatasetFragmentationMetricProducer : IMetricProducer
	{
		private const string _BUCKET_PREFIX = "Bucket";

		public DatasetFragmentationMetricProducer(
			IObservable<IBucketsProvider> bucketsProvider,
			IObservable<TransferStatistics> statisticsObservable,
			ITimeProvider timeProvider)
		{
			// Emits only when the bucket source completes: the last provider that had buckets, or
			// null if none had them.
			IObservable<IBucketsProvider> bucketsObservable = bucketsProvider
				.LastOrDefaultAsync(x => x.Buckets != null);

			// Both inputs yield at most one value, so at most one tuple forms, and its timestamp
			// is read at that moment.
			IObservable<(Guid CorrelationId, DateTime UtcNow, IReadOnlyDictionary<SizeBucket, ulong> Buckets)>
				statisticsObservableWithBuckets = statisticsObservable.Take(1).CombineLatest(bucketsObservable,
					(statistics, buckets) =>
						(
							statistics.CorrelationId, timeProvider.UtcNow,
							Buckets: buckets?.Buckets)); // check bucket provided here to avoid creating unused metrics later on

			// Each bucket entry becomes a metric named Bucket.<key> carrying its count; all of
			// them share one correlation id and timestamp.
			IObservable<DatasetFragmentationMetric> metricsObservable = statisticsObservableWithBuckets
				.Where(x => x.Buckets != null)
				.Select(x => x.Buckets.AsEnumerable()
					.Select(y => new DatasetFragmentationMetric($"{_BUCKET_PREFIX}.{y.Key}",
						y.Value, x.CorrelationId, x.UtcNow)))
				.SelectMany(x => x.ToObservable());

			MetricProducer = metricsObservable;
		}

		/// <summary>
		/// Holds no disposable resources.
		/// </summary>
		public void Dispose()
		{
		}

		public IObservable<ITelemetryMetric> MetricProducer { get; }
	}
}
