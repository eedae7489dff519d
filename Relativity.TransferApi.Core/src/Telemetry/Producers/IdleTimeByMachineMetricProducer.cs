/*
 * Samples the Windows PhysicalDisk idle-time percentage summed over all disks and emits each
 * reading as a machine-level metric. The base producer supplies the stream and calls CreateMetric
 * for each value.
 */
using System;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Telemetry.Metrics.Machine;
using Relativity.TransferApi.Interfaces.Telemetry;
using Serilog;

// ReSharper disable once CheckNamespace
namespace Relativity.TransferApi.Core.Telemetry.Producers
{
	/// <summary>
	/// Responsible for producing <see cref="IdleTimeByMachineMetric"/> objects periodically at the given interval. 
	/// Unit: percentage (0 to 100%).
	/// </summary>
	[Obsolete("Metric no longer in use, will be removed soon.")]
	internal sealed class IdleTimeByMachineMetricProducer : PerformanceCounterMetricProducer
	{
		private const string _CATEGORY_NAME = "PhysicalDisk";
		private const string _COUNTER_NAME = "% Idle Time";
		/// <summary>
		/// "_Total" is the counter instance that aggregates every physical disk, so the reading is
		/// machine-wide rather than per disk.
		/// </summary>
		private const string _INSTANCE_NAME = "_Total";

		/// <summary>
		/// The base receives "_Total" in its process-name slot. CreateMetric does not pass
		/// ProcessName on, so the metric carries no process.
		/// </summary>
		internal IdleTimeByMachineMetricProducer(
			ITimeProvider timeProvider,
			IPerformanceCounterFactory performanceCounterFactory,
			Guid correlationId,
			TimeSpan metricRetrievalFrequency,
			ILogger logger) : base(
			timeProvider,
			performanceCounterFactory.CreateWindowsSpecific(_CATEGORY_NAME, _COUNTER_NAME, _INSTANCE_NAME),
			correlationId,
			_INSTANCE_NAME,
			metricRetrievalFrequency,
			logger)
		{
		}

		protected override ITelemetryMetric CreateMetric()
		{
			return new IdleTimeByMachineMetric(CorrelationId, TimeProvider.UtcNow, Counter.NextValue());
		}
	}
}
