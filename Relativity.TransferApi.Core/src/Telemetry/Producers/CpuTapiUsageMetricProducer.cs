/*
 * Samples this process's CPU usage from the Windows Process processor-time counter for the process
 * name, producing one CPU usage metric on each CreateMetric call.
 */
using System;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Telemetry.Metrics.Process;
using Relativity.TransferApi.Interfaces.Telemetry;
using Serilog;

namespace Relativity.TransferApi.Core.Telemetry.Producers
{
	/// <summary>
	/// Generates a new sample that measures TAPI CPU usage. It's useful to see how much CPU is TAPI using.
	/// </summary>
	internal sealed class CpuTapiUsageMetricProducer : PerformanceCounterMetricProducer
	{
		private const string _CATEGORY_NAME = "Process";
		private const string _COUNTER_NAME = "% Processor Time";

		internal CpuTapiUsageMetricProducer(
			ITimeProvider timeProvider,
			IPerformanceCounterFactory performanceCounterFactory,
			IProcessInfoProvider processInfoProvider,
			Guid correlationId,
			TimeSpan metricRetrievalFrequency,
			ILogger logger) : base(
			timeProvider,
			performanceCounterFactory.CreateWindowsSpecific(_CATEGORY_NAME, _COUNTER_NAME,
				processInfoProvider.ProcessName),
			correlationId,
			processInfoProvider.ProcessName,
			metricRetrievalFrequency,
			logger)
		{
		}

		protected override ITelemetryMetric CreateMetric()
		{
			var usage = CalculateTapiUsage();
			return new CpuTapiUsageMetric(CorrelationId, TimeProvider.UtcNow, ProcessName, usage);
		}

		/// <summary>
		/// A process's % Processor Time sums all cores and can exceed 100, so it is divided by the
		/// core count and rounded to two places: on 4 cores a reading of 200 gives 50.00.
		/// </summary>
		private float CalculateTapiUsage() =>
			(float) Math.Round(Counter.NextValue() / Environment.ProcessorCount, 2);
	}
}
