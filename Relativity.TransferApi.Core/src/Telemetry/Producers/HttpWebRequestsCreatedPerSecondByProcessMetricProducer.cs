/*
 * Samples the per-process .NET Framework networking counter for HTTP web requests created per
 * second and wraps each reading in a telemetry metric. The constructor asks the factory for a .NET
 * Framework-specific counter for this process's instance and passes that counter and the same
 * instance name to the base producer. The base producer then builds the metric stream around
 * CreateMetric.
 */
using System;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Telemetry.Metrics.Process;
using Relativity.TransferApi.Interfaces.Telemetry;
using Serilog;

// ReSharper disable once CheckNamespace
namespace Relativity.TransferApi.Core.Telemetry.Producers
{
	/// <summary>
	/// Responsible for producing <see cref="HttpWebRequestsCreatedPerSecondByProcessMetric"/> objects periodically at the given interval. 
	/// Unit: requests/second. RAPTORs specific.
	/// </summary>
	internal sealed class HttpWebRequestsCreatedPerSecondByProcessMetricProducer : PerformanceCounterMetricProducer
	{
		private const string _CATEGORY_NAME = ".NET CLR Networking 4.0.0.0";
		private const string _COUNTER_NAME = "HttpWebRequests Created/Sec";

		/// <summary>
		/// The instance name is used twice: to select the counter instance, and as the process name
		/// that each metric carries.
		/// </summary>
		internal HttpWebRequestsCreatedPerSecondByProcessMetricProducer(
			ITimeProvider timeProvider,
			IPerformanceCounterFactory performanceCounterFactory,
			IProcessInfoProvider processInfoProvider,
			Guid correlationId,
			TimeSpan metricRetrievalFrequency,
			ILogger logger) : base(
			timeProvider,
			performanceCounterFactory.CreateNetFrameworkSpecific(
				_CATEGORY_NAME,
				_COUNTER_NAME,
				processInfoProvider.InstanceNameForNetFrameworkCounters),
			correlationId,
			processInfoProvider.InstanceNameForNetFrameworkCounters,
			metricRetrievalFrequency,
			logger)
		{
		}

		/// <summary>
		/// The base constructor hands this method as a delegate to the observable creator. Each
		/// call reads the counter's next value and stamps it with the current UTC time.
		/// </summary>
		protected override ITelemetryMetric CreateMetric()
		{
			return new HttpWebRequestsCreatedPerSecondByProcessMetric(
				CorrelationId,
				TimeProvider.UtcNow,
				ProcessName,
				Counter.NextValue());
		}
	}
}
