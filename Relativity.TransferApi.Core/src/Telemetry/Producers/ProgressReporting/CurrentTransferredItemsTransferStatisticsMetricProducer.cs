/*
 * Maps every transfer statistics snapshot from the source stream to a transferred-items metric,
 * without filtering. The mapping is lazy and this class holds no subscription, so Dispose has
 * nothing to release.
 */
namespace Relativity.TransferApi.Core.Telemetry.Producers.ProgressReporting
{
	using System;
	using System.Reactive.Linq;

	using Relativity.TransferApi.Core.Interfaces.Telemetry;
	using Relativity.TransferApi.Core.Telemetry.Metrics.ProgressReporting;
	using Relativity.TransferApi.Interfaces.Dto;

	internal class CurrentTransferredItemsTransferStatisticsMetricProducer : IMetricProducer
	{
		public CurrentTransferredItemsTransferStatisticsMetricProducer(IObservable<TransferStatistics> observable)
		{
			this.MetricProducer = observable.Select(ts => new CurrentTransferredItemsTransferStatisticsMetric(ts));
		}

		public IObservable<Relativity.TransferApi.Interfaces.Telemetry.ITelemetryMetric> MetricProducer { get; }

		public void Dispose()
		{
		}
	}
}
