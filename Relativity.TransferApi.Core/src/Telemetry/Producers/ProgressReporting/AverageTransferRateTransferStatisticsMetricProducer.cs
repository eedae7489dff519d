/*
 * Maps each transfer statistics snapshot from the given stream to an average-transfer-rate metric,
 * one metric per snapshot.
 */
using System;
using System.Reactive.Linq;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Metrics.ProgressReporting;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Core.Telemetry.Producers.ProgressReporting
{
    internal class AverageTransferRateTransferStatisticsMetricProducer : IMetricProducer
    {
        public AverageTransferRateTransferStatisticsMetricProducer(IObservable<TransferStatistics> observable)
        {
            // The projection is lazy, so metrics appear only while something is subscribed.
            MetricProducer = observable.Select(ts => new AverageTransferRateTransferStatisticsMetric(ts));
        }

        public IObservable<TransferApi.Interfaces.Telemetry.ITelemetryMetric> MetricProducer { get; }

        /// <summary>
        /// Nothing is owned here; the source stream belongs to the caller.
        /// </summary>
        public void Dispose()
        {

        }
    }
}
