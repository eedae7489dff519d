/*
 * Samples the Windows "Process" category's Private Bytes counter for the current process and emits
 * each rounded reading as a RAM usage metric. The base producer holds the counter and the stream
 * and calls CreateMetric for each sample.
 */
using System;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Telemetry.Metrics.Process;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry.Producers
{
    internal sealed class RamTapiProcessUsageMetricProducer : PerformanceCounterMetricProducer
    {
        private const string _CATEGORY_NAME = "Process";
        private const string _COUNTER_NAME = "Private Bytes";

        /// <summary>
        /// ProcessName serves both as the counter instance and as the process name each metric
        /// carries.
        /// </summary>
        internal RamTapiProcessUsageMetricProducer(
            ITimeProvider timeProvider,
            IPerformanceCounterFactory performanceCounterFactory,
            IProcessInfoProvider processInfoProvider,
            Guid correlationId,
            TimeSpan metricRetrievalFrequency,
            Serilog.ILogger logger) : base(
                timeProvider,
                performanceCounterFactory.CreateWindowsSpecific(
                    _CATEGORY_NAME, _COUNTER_NAME, processInfoProvider.ProcessName),
                correlationId,
                processInfoProvider.ProcessName,
                metricRetrievalFrequency,
                logger)
        {

        }

        protected override ITelemetryMetric CreateMetric()
        {
            // The helper reads the counter once per metric, so each metric reflects one fresh
            // sample.
            var ramUsageMb = CalculateTapiUsage();

            return new RamTapiUsageMetric(CorrelationId, TimeProvider.UtcNow, ProcessName, ramUsageMb);
        }

        private float CalculateTapiUsage()
        {
            // The reading is rounded to two decimals before narrowing to float; for example,
            // 1234.5678 becomes 1234.57.
            var ramUsageMb = (float) Math.Round(Counter.NextValue(), 2);

            return ramUsageMb;
        }
    }
}
