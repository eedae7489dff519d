using System;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Telemetry.Metrics.Process;
using Relativity.TransferApi.Interfaces.Telemetry;
using Serilog;

namespace Relativity.TransferApi.Core.Telemetry.Producers
{
	/// <summary>
	/// Generates new samples about the HTTP web requests average lifetime. It's useful to see
	/// how long the requests are taking on average. It's an indicator for poor performance.
	/// </summary>
	[Obsolete("Metric no longer in use, will be removed soon.")]
	internal sealed class HttpWebRequestsAverageLifetimeByProcessMetricProducer : PerformanceCounterMetricProducer
	{
		private const string _CATEGORY_NAME = ".NET CLR Networking 4.0.0.0";
		private const string _COUNTER_NAME = "HttpWebRequests Average Lifetime";

		/// <summary>
		/// Networking counters are per-process and use the .NET Framework instance naming, not the
		/// plain process name.
		/// </summary>
		internal HttpWebRequestsAverageLifetimeByProcessMetricProducer(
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
		/// Reports the counter's average request lifetime as read, without scaling.
		/// </summary>
		protected override ITelemetryMetric CreateMetric() =>
			new HttpWebRequestsAverageLifetimeByProcessMetric(CorrelationId, TimeProvider.UtcNow, ProcessName,
				Counter.NextValue());
	}
}
