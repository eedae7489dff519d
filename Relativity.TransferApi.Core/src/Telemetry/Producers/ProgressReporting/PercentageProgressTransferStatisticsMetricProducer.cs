/*
 * Maps transfer statistics snapshots to progress percentage metrics. The mapping is lazy, and this
 * class holds no subscription for Dispose to release.
 */
using System;
using System.Reactive.Linq;

using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Metrics.ProgressReporting;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Core.Telemetry.Producers.ProgressReporting
{
	internal class PercentageProgressTransferStatisticsMetricProducer: IMetricProducer
	{
		public PercentageProgressTransferStatisticsMetricProducer(IObservable<TransferStatistics> observable)
		{
			// Snapshots with no progress value are dropped first. PercentageProgress.Value is then
			// read only when it is set, so snapshots before progress is known produce nothing.
			this.MetricProducer = observable.Where(ts => ts.PercentageProgress.HasValue)
											.Select(ts => new PercentageProgressTransferStatisticsMetric(ts.CorrelationId, ts.Timestamp, ts.PercentageProgress.Value));
		}

		public IObservable<Relativity.TransferApi.Interfaces.Telemetry.ITelemetryMetric> MetricProducer { get; }

		public void Dispose()
		{
		}
	}
}
