using System;
using System.Reactive.Linq;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Telemetry.Metrics;
using Relativity.TransferApi.Interfaces.Telemetry;
using Serilog;

namespace Relativity.TransferApi.Core.Telemetry.Producers
{
    /// <summary>
    /// Responsible for producing <see cref=" ITelemetryMetric"/> C# observable object.
    /// It uses <see cref="IPerformanceCounter"/> object to retrieve metrics and disposes it afterwards.
    /// </summary>
    internal abstract class PerformanceCounterMetricProducer : IMetricProducer
    {
        /// <summary>
        /// Base class for metrics sampled on a timer from one performance counter; it takes
        /// ownership of the counter and disposes it.
        /// </summary>
        protected PerformanceCounterMetricProducer(
            ITimeProvider timeProvider,
            IPerformanceCounter performanceCounter,
            Guid correlationId,
            string processName,
            TimeSpan metricRetrievalFrequency,
            ILogger logger)
        {
            TimeProvider = timeProvider;
            CorrelationId = correlationId;
            ProcessName = processName;
            Counter = performanceCounter;
            // CreateMetric is virtual and is called from the base constructor path, so derived
            // overrides must depend only on base properties set above. The stop flag is passed as
            // a lambda so later changes to it are seen at each tick.
            MetricProducer = MetricProducerObservableCreator.Create<ITelemetryMetric>(
                Counter, metricRetrievalFrequency, CreateMetric, () => _stopObservable, logger);
        }

        /// <summary>
        /// Unique transfer activity identity.
        /// </summary>
        protected Guid CorrelationId { get; }
        /// <summary>
        /// Process name.
        /// </summary>
        protected string ProcessName { get; }
        /// <summary>
        /// Provides access to current UTC time.
        /// </summary>
        protected ITimeProvider TimeProvider { get; }
        /// <summary>
        /// Object used to retrieve values from performance counters.
        /// </summary>
        protected IPerformanceCounter Counter { get; }

        /// <summary>
        /// Contains specific metric initialization.
        /// </summary>
        protected abstract ITelemetryMetric CreateMetric();
        public IObservable<ITelemetryMetric> MetricProducer { get; }

        private bool _disposed;
        private bool _stopObservable;

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Sets the stop flag before disposing the counter, so the observable stops sampling before
        /// the counter goes away; repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _stopObservable = true;
                Counter?.Dispose();
            }

            _disposed = true;
        }
    }
}
