using System;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Telemetry.Metrics.Process;
using Relativity.TransferApi.Interfaces.Telemetry;
using Serilog;

namespace Relativity.TransferApi.Core.Telemetry.Producers
{
	/// <summary>
	/// Generates new samples about the HTTP web requests average queue time. It's useful to see
	/// how long the requests have to wait before reaching the web server. It's an indicator for poor performance.
	/// </summary>
	[Obsolete("Metric no longer in use, will be removed soon.")]
	internal sealed class HttpWebRequestsAverageQueueTimeByProcessMetricProducer : PerformanceCounterMetricProducer
	{
		private const string _CATEGORY_NAME = ".NET CLR Networking 4.0.0.0";
		private const string _COUNTER_NAME = "HttpWebRequests Average Queue Time";

		/// <summary>
		/// Same process and instance naming as the lifetime producer; only the counter name
		/// differs.
		/// </summary>
		internal HttpWebRequestsAverageQueueTimeByProcessMetricProducer(
			ITimeProvider timeProvider,
			IPerformanceCounterFactory performanceCounterFactory,
			IProcessInfoProvider processInfoProvider,
			Guid correlationId,
			TimeSpan metricRetrievalFrequency,
			ILogger logger) : base(
			timeProvider,
			performanceCounterFactory.CreateNetFrameworkSpecific(_CATEGORY_NAME, _COUNTER_NAME,
				processInfoProvider.InstanceNameForNetFrameworkCounters),
			correlationId,
			processInfoProvider.InstanceNameForNetFrameworkCounters,
			metricRetrievalFrequency,
			logger)
		{
		}

		/// <summary>
		/// Reports the counter's average queue time as read, without scaling.
		/// </summary>
		protected override ITelemetryMetric CreateMetric() =>
			new HttpWebRequestsAverageQueueTimeByProcessMetric(CorrelationId, TimeProvider.UtcNow, ProcessName,
				Counter.NextValue());
	}
}
