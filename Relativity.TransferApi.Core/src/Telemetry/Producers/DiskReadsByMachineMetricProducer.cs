using System;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Telemetry.Metrics.Machine;
using Relativity.TransferApi.Interfaces.Telemetry;
using Serilog;

namespace Relativity.TransferApi.Core.Telemetry.Producers
{
	/// <summary>
	/// Generates new samples about overall machine disk usage. It's useful to see how much machine is busy or if it's
	/// even busy at all. It's an indicator for poor performance. 
	/// </summary>
	[Obsolete("Metric no longer in use, will be removed soon.")]
	internal sealed class DiskReadsByMachineMetricProducer : PerformanceCounterMetricProducer
	{
		private const string _CATEGORY_NAME = "PhysicalDisk";
		private const string _COUNTER_NAME = "Disk Reads/sec";
		private const string _INSTANCE_NAME = "_Total";

		/// <summary>
		/// Samples the disk reads per second rate over all physical disks; the first read of a rate
		/// counter may be zero.
		/// </summary>
		internal DiskReadsByMachineMetricProducer(
			ITimeProvider timeProvider,
			IPerformanceCounterFactory performanceCounterFactory,
			Guid correlationId,
			TimeSpan metricRetrievalFrequency,
			ILogger logger
		) : base(
			timeProvider,
			performanceCounterFactory.CreateWindowsSpecific(_CATEGORY_NAME, _COUNTER_NAME, _INSTANCE_NAME),
			correlationId,
			_INSTANCE_NAME,
			metricRetrievalFrequency,
			logger)
		{
		}

		protected override ITelemetryMetric CreateMetric() =>
			new DiskReadsByMachineMetric(CorrelationId, TimeProvider.UtcNow, Counter.NextValue());
	}
}
