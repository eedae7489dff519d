/*
 * Samples the per-process .NET Framework networking counter for HTTP web requests queued per
 * second and turns each reading into a telemetry metric. Like the created-per-second producer, it
 * gets a .NET Framework-specific counter for the process's instance name and gives both to the
 * base producer. The base producer builds the metric stream that calls CreateMetric.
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
	/// Responsible for producing <see cref="HttpWebRequestsQueuedPerSecondByProcessMetric"/> objects periodically at the given interval. 
	/// Unit: requests/second. RAPTORs specific.
	/// </summary>
	[Obsolete("Metric no longer in use, will be removed soon.")]
	internal sealed class HttpWebRequestsQueuedPerSecondByProcessMetricProducer : PerformanceCounterMetricProducer
	{
		private const string _CATEGORY_NAME = ".NET CLR Networking 4.0.0.0";
		private const string _COUNTER_NAME = "HttpWebRequests Queued/Sec";

		/// <summary>
		/// The process's instance name selects the counter instance and also becomes the
		/// ProcessName later copied into each metric.
		/// </summary>
		internal HttpWebRequestsQueuedPerSecondByProcessMetricProducer(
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
		/// The base producer invokes this through a delegate. It pairs the counter's next reading
		/// with the correlation ID, the current UTC time and the instance name.
		/// </summary>
		protected override ITelemetryMetric CreateMetric()
		{
			return new HttpWebRequestsQueuedPerSecondByProcessMetric(
				CorrelationId,
				TimeProvider.UtcNow,
				ProcessName,
				Counter.NextValue());
		}
	}
}
