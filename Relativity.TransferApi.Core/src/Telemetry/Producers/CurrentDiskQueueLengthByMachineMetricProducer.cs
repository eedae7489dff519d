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
	internal sealed class CurrentDiskQueueLengthByMachineMetricProducer : PerformanceCounterMetricProducer
	{
		private const string _CATEGORY_NAME = "PhysicalDisk";
		private const string _COUNTER_NAME = "Current Disk Queue Length";
		private const string _INSTANCE_NAME = "_Total";

		internal CurrentDiskQueueLengthByMachineMetricProducer(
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

		/// <summary>
		/// Queue length is a current value, not a rate, so the raw counter value is reported
		/// unscaled.
		/// </summary>
		protected override ITelemetryMetric CreateMetric() =>
			new CurrentDiskQueueLengthByMachineMetric(CorrelationId, TimeProvider.UtcNow, Counter.NextValue());
	}
}
