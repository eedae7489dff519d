/*
 * Maps transfer statistics snapshots to estimated-time metrics in seconds. The mapping is lazy,
 * and this class holds no subscription for Dispose to release.
 */
using System;
using System.Reactive.Linq;

using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Metrics.ProgressReporting;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Core.Telemetry.Producers.ProgressReporting
{
	internal class EstimatedTimeTransferStatisticsMetricProducer: IMetricProducer
	{
		public EstimatedTimeTransferStatisticsMetricProducer(IObservable<TransferStatistics> observable)
		{
			// Snapshots with no estimated time are dropped first, so EstimatedTime.Value is read
			// only when a value exists and never throws.
			this.MetricProducer = observable.Where(ts => ts.EstimatedTime.HasValue)
											.Select(ts => new EstimatedTimeTransferStatisticsMetric(ts.CorrelationId, ts.Timestamp, ts.EstimatedTime.Value));
		}

		public IObservable<Relativity.TransferApi.Interfaces.Telemetry.ITelemetryMetric> MetricProducer { get; }

		public void Dispose()
		{
		}
	}
}
