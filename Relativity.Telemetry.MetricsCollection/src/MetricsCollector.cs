/*
 * Turns each logging call into a `Metric` stamped with the current time and hands it to a local
 * queue, along with the current result of `EnableWhiteList`. The queue is built lazily, so it only
 * starts when `Queue` is first read. Shorter overloads fill a missing client domain with
 * `Guid.Empty` and a missing workflow with an empty string. They funnel into one five-argument
 * method per metric type, which swallows every exception so logging never fails the caller. Timers
 * live in a concurrent dictionary keyed by bucket and workflow: `StartTimer` adds a running
 * stopwatch, `EndTimer` removes it and logs the elapsed milliseconds, and `CancelTimer` removes it
 * silently. `Dispose` stops and disposes the queue once.
 */
using System;
using Relativity.Services.DataContracts.DTOs.MetricsCollection;
using System.Collections.Concurrent;
using Relativity.Services.ServiceProxy;
using System.Threading;
using System.Diagnostics;
using Relativity.Logging;
using System.Collections.Generic;

namespace Relativity.Telemetry.MetricsCollection
{
	public class MetricsCollector : IMetricsCollector, IDisposable
	{
		public static Guid MASTER_GUID = new Guid("BD10A60D-B8EC-4928-84EE-6FC4F30D9612");
		/// <summary>
		/// These names only label the debug log line written by `LogDebugBucketAndValue`; they do
		/// not affect the metric that is queued.
		/// </summary>
		private static readonly string _LOG_COUNT = "LogCount";
		private static readonly string _LOG_GAUGE = "LogGauge";
		private static readonly string _LOG_TIMER = "LogTimer";
		private static readonly string _LOG_STRING = "LogPointInTimeString";
		private static readonly string _LOG_LONG = "LogPointInTimeLong";
		private static readonly string _LOG_DOUBLE = "LogPointInTimeDouble";
		private bool _disposed;
		private Lazy<ILocalMetricsQueue> _lazyQueue;

		/// <summary>
		/// The queue is initialized lazily, which keeps it thread safe
		/// while still allowing it to be replaced after the MetricsCollector is constructed.
		/// </summary>
		internal ILocalMetricsQueue Queue
		{
			get
			{
				// Returns null when no `Lazy` has been set. It can also return null when a null
				// queue was supplied, and every log method checks for that before queuing.
				return _lazyQueue != null ? _lazyQueue.Value : null;
			}
			set
			{
				// Replaces the whole `Lazy`, so a queue from `InitializeQueue` that was never read
				// is never started. The setter does not stop or dispose a queue the previous
				// `Lazy` already created.
				_lazyQueue = new Lazy<ILocalMetricsQueue>(() => value);
			}
		}

		/// <summary>
		/// Invoked once per metric at log time rather than cached, so the caller can switch
		/// whitelisting on the fly. If the delegate throws, that metric is dropped by the
		/// surrounding catch.
		/// </summary>
		public Func<bool> EnableWhiteList { get; set; } = () => true;

		public MetricsCollector(Uri keplerEndpoint, Func<Credentials> getCredentials)
		{
			// `getCredentials` is also invoked right away below to build the initial
			// authentication header, so it must already return usable credentials during
			// construction.
			var credentialHandler = new CredentialHandler(getCredentials);
			IMetricsCollectionManager client = new KeplerServiceFactory(
					new KeplerServiceFactorySettings(keplerEndpoint,
					getCredentials().GetAuthenticationHeaderValue(), WireProtocolVersion.JSONv13, credentialHandler)
				).GetClient<IMetricsCollectionManager>();
			// The Kepler client exists now, but `LocalMetricsQueue.StartNew` waits until the first
			// read of `Queue`.
			this.InitializeQueue(client);
		}

		internal MetricsCollector(IMetricsCollectionManager manager)
		{
			this.InitializeQueue(manager);
		}

		internal MetricsCollector(ILocalMetricsQueue queue)
		{
			// The queue is used exactly as given. With a null queue, log calls only write the
			// debug line, and `StartTimer` returns an empty string.
			_lazyQueue = new Lazy<ILocalMetricsQueue>(() => queue);
		}

		/// <summary>
		/// Keyed by `CreateMetricIdentifier`, so timers can be started and ended from different
		/// threads without extra locking.
		/// </summary>
		internal ConcurrentDictionary<string, TrackedMetric> _trackedMetrics = new ConcurrentDictionary<string, TrackedMetric>();
		private ILog _logger = Log.Logger.ForContext<MetricsCollector>();

		#region Public Methods

		/// <summary>
		/// Lazily creates the queue from the given manager.
		/// </summary>
		internal void InitializeQueue(IMetricsCollectionManager manager)
		{
			// `Lazy`'s default thread-safe mode runs `StartNew` at most once, even when several
			// threads log their first metric at the same moment.
			_lazyQueue = new Lazy<ILocalMetricsQueue>(() => LocalMetricsQueue.StartNew(manager));
		}

		public void LogCount(string bucket, Guid workspaceGuid, long count)
		{
			// The other metric types follow the same overload pattern: a missing client domain
			// becomes `Guid.Empty` and a missing workflow becomes `String.Empty`.
			LogCount(bucket, workspaceGuid, Guid.Empty, String.Empty, count);
		}

		public void LogCount(string bucket, Guid workspaceGuid, string workflowID, long count)
		{
			LogCount(bucket, workspaceGuid, Guid.Empty, workflowID, count);
		}

		public void LogCount(string bucket, Guid workspaceGuid, Guid clientDomainGuid, long count)
		{
			LogCount(bucket, workspaceGuid, clientDomainGuid, String.Empty, count);
		}

		public void LogCount(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, long count)
		{
			try
			{
				// Written before the queue check, so the debug line appears even when no queue
				// exists.
				LogDebugBucketAndValue(_LOG_COUNT, bucket, count);

				if (Queue != null)
				{
					// A null `workflowID` from the string overloads is normalised to empty. The
					// timestamp is taken here, at call time, not when the queue sends the metric.
					var metric = new Metric(DateTimeOffset.Now, bucket, workspaceGuid, clientDomainGuid, workflowID ?? String.Empty, MetricTypes.Counter, count);
					Queue.LogMetric(metric, EnableWhiteList());
				}
			}
			catch (Exception)
			{
			}
		}

		public void LogGauge(string bucket, Guid workspaceGuid, long value)
		{
			LogGauge(bucket, workspaceGuid, Guid.Empty, String.Empty, value);
		}

		public void LogGauge(string bucket, Guid workspaceGuid, string workflowID, long value)
		{
			LogGauge(bucket, workspaceGuid, Guid.Empty, workflowID, value);
		}

		public void LogGauge(string bucket, Guid workspaceGuid, Guid clientDomainGuid, long value)
		{
			LogGauge(bucket, workspaceGuid, clientDomainGuid, String.Empty, value);
		}

		public void LogGauge(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, long value)
		{
			try
			{
				LogDebugBucketAndValue(_LOG_GAUGE, bucket, value);

				if (Queue != null)
				{
					// Same flow as `LogCount`, but the metric is typed as a gauge.
					var metric = new Metric(DateTimeOffset.Now, bucket, workspaceGuid, clientDomainGuid, workflowID ?? String.Empty, MetricTypes.Gauge, value);
					Queue.LogMetric(metric, EnableWhiteList());
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Logs a string value.
		/// </summary>
		public void LogPointInTimeString(string bucket, Guid workspaceGuid, string value)
		{
			LogPointInTimeString(bucket, workspaceGuid, Guid.Empty, String.Empty, value);
		}

		public void LogPointInTimeString(string bucket, Guid workspaceGuid, string workflowID, string value)
		{
			LogPointInTimeString(bucket, workspaceGuid, Guid.Empty, workflowID, value);
		}

		public void LogPointInTimeString(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string value)
		{
			LogPointInTimeString(bucket, workspaceGuid, clientDomainGuid, String.Empty, value);
		}

		public void LogPointInTimeString(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, string value)
		{
			try
			{
				LogDebugBucketAndValue(_LOG_STRING, bucket, value);

				if (Queue != null)
				{
					// Point-in-time strings carry the text value itself, and the debug log prints
					// it unchanged.
					var metric = new Metric(DateTimeOffset.Now, bucket, workspaceGuid, clientDomainGuid, workflowID ?? String.Empty, MetricTypes.PointInTimeString, value);
					Queue.LogMetric(metric, EnableWhiteList());
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Logs a long.
		/// </summary>
		public void LogPointInTimeLong(string bucket, Guid workspaceGuid, long value)
		{
			LogPointInTimeLong(bucket, workspaceGuid, Guid.Empty, String.Empty, value);
		}

		public void LogPointInTimeLong(string bucket, Guid workspaceGuid, string workflowID, long value)
		{
			LogPointInTimeLong(bucket, workspaceGuid, Guid.Empty, workflowID, value);
		}

		public void LogPointInTimeLong(string bucket, Guid workspaceGuid, Guid clientDomainGuid, long value)
		{
			LogPointInTimeLong(bucket, workspaceGuid, clientDomainGuid, String.Empty, value);
		}

		public void LogPointInTimeLong(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, long value)
		{
			try
			{
				LogDebugBucketAndValue(_LOG_LONG, bucket, value);

				if (Queue != null)
				{
					// A long maps to `PointInTimeInteger`; the double overload below maps to
					// `PointInTimeFloat`.
					var metric = new Metric(DateTimeOffset.Now, bucket, workspaceGuid, clientDomainGuid, workflowID ?? String.Empty, MetricTypes.PointInTimeInteger, value);
					Queue.LogMetric(metric, EnableWhiteList());
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Logs a double.
		/// </summary>
		public void LogPointInTimeDouble(string bucket, Guid workspaceGuid, double value)
		{
			LogPointInTimeDouble(bucket, workspaceGuid, Guid.Empty, String.Empty, value);
		}

		public void LogPointInTimeDouble(string bucket, Guid workspaceGuid, string workflowID, double value)
		{
			LogPointInTimeDouble(bucket, workspaceGuid, Guid.Empty, workflowID, value);
		}

		public void LogPointInTimeDouble(string bucket, Guid workspaceGuid, Guid clientDomainGuid, double value)
		{
			LogPointInTimeDouble(bucket, workspaceGuid, clientDomainGuid, String.Empty, value);
		}

		public void LogPointInTimeDouble(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, double value)
		{
			try
			{
				LogDebugBucketAndValue(_LOG_DOUBLE, bucket, value);

				if (Queue != null)
				{
					// The stray second semicolon is just an empty statement and has no effect.
					var metric = new Metric(DateTimeOffset.Now, bucket, workspaceGuid, clientDomainGuid, workflowID ?? String.Empty, MetricTypes.PointInTimeFloat, value); ;
					Queue.LogMetric(metric, EnableWhiteList());
				}
			}
			catch (Exception)
			{
			}
		}

		public void LogTimer(string bucket, Guid workspaceGuid, long milliseconds)
		{
			LogTimer(bucket, workspaceGuid, Guid.Empty, String.Empty, milliseconds);
		}

		public void LogTimer(string bucket, Guid workspaceGuid, string workflowID, long milliseconds)
		{
			LogTimer(bucket, workspaceGuid, Guid.Empty, workflowID, milliseconds);
		}

		public void LogTimer(string bucket, Guid workspaceGuid, Guid clientDomainGuid, long milliseconds)
		{
			LogTimer(bucket, workspaceGuid, clientDomainGuid, String.Empty, milliseconds);
		}

		public void LogTimer(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, long milliseconds)
		{
			try
			{
				LogDebugBucketAndValue(_LOG_TIMER, bucket, milliseconds);

				if (Queue != null)
				{
					// The long is widened to double, so timer metrics always carry a double; for
					// example, 1500 becomes 1500.0.
					var metric = new Metric(DateTimeOffset.Now, bucket, workspaceGuid, clientDomainGuid, workflowID ?? String.Empty, MetricTypes.Timer, (double)milliseconds);
					Queue.LogMetric(metric, EnableWhiteList());
				}
			}
			catch (Exception)
			{
			}
		}

		public void LogTimer(string bucket, Guid workspaceGuid, double milliseconds)
		{
			// An integer argument such as 250 binds to the long overloads, because long is the
			// better conversion; only a double argument reaches this chain.
			LogTimer(bucket, workspaceGuid, Guid.Empty, String.Empty, milliseconds);
		}

		public void LogTimer(string bucket, Guid workspaceGuid, string workflowID, double milliseconds)
		{
			LogTimer(bucket, workspaceGuid, Guid.Empty, workflowID, milliseconds);
		}

		public void LogTimer(string bucket, Guid workspaceGuid, Guid clientDomainGuid, double milliseconds)
		{
			LogTimer(bucket, workspaceGuid, clientDomainGuid, String.Empty, milliseconds);
		}

		public void LogTimer(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, double milliseconds)
		{
			try
			{
				LogDebugBucketAndValue(_LOG_TIMER, bucket, milliseconds);

				if (Queue != null)
				{
					var metric = new Metric(DateTimeOffset.Now, bucket, workspaceGuid, clientDomainGuid, workflowID ?? String.Empty, MetricTypes.Timer, milliseconds);
					Queue.LogMetric(metric, EnableWhiteList());
				}
			}
			catch (Exception)
			{
			}
		}

		#endregion

		#region Private/Protected and Internal methods

		private void LogDebugBucketAndValue(string metricTypeName, string bucket, object value)
		{
			// Placeholders are filled by position from the arguments that follow, and `value` is
			// boxed to object for any metric type.
			_logger.LogDebug("{metricTypeName}: {bucket} : value {value}", metricTypeName, bucket, value);
		}

		#endregion

		#region Metric Timing

		/// <summary>
		/// Creates a timer so that multiple timing events can happen at the same time
		/// </summary>
		/// <returns>The unique identifier of the timing event created.</returns>
		public string StartTimer(string bucket, Guid workspaceGuid, string workflowID)
		{
			return StartTimer(bucket, workspaceGuid, Guid.Empty, workflowID);
		}

		public string StartTimer(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID)
		{
			// Stays empty when there is no queue or something throws. Built identifiers always
			// contain a pipe, so `EndTimer("")` matches nothing and logs nothing.
			string metricID = string.Empty;
			try
			{
				if (Queue != null)
				{
					// For bucket "Import" and workflow "42", the key is "Import|42". Workspace and
					// client domain are not part of the key, so they cannot keep two timers apart.
					metricID = this.CreateMetricIdentifier(bucket, workflowID);
					_logger.LogDebug("StartTimer : {bucket}", metricID);

					var tracker = new TrackedMetric(bucket, workspaceGuid, clientDomainGuid, workflowID);
					// A second start with the same key replaces the first tracker and its
					// stopwatch. A timer started at 0 ms and restarted at 300 ms reports only the
					// time since 300 ms.
					_trackedMetrics.AddOrUpdate(metricID, tracker, (k, v) => tracker);
				}
			}
			catch (Exception)
			{
				metricID = string.Empty;
			}

			return metricID;
		}

		/// <summary>
		/// EndTimer logs the time in milliseconds that the metric ran.
		/// </summary>
		/// <param name="metricID">The unique timer identifier</param>
		public void EndTimer(string metricID)
		{
			_logger.LogDebug("EndTimer : {bucket}", metricID);
			// Removing before logging means only one of several `EndTimer` calls with the same ID
			// logs. A null ID throws from the dictionary, because this method has no catch.
			if (_trackedMetrics.TryRemove(metricID, out var tracked))
			{
				var elapsedMilliseconds = tracked.StopAndGetElapsedMs();
				// Elapsed time is a double here, so this uses the double `LogTimer` chain, which
				// also swallows failures.
				this.LogTimer(tracked.Bucket, tracked.WorkspaceGuid, tracked.ClientDomainGuid, tracked.WorkflowID, elapsedMilliseconds);
			}
		}

		/// <summary>
		/// CancelTimer removes the timer from the list of trackedmetrics without logging it.
		/// </summary>
		public void CancelTimer(string metricID)
		{
			TrackedMetric tracked;
			// The stopwatch is simply dropped without being stopped. An unknown ID is ignored.
			_trackedMetrics.TryRemove(metricID, out tracked);
		}


		/// <summary>
		/// Creates the timing identifier. If more than one timer uses the same bucket and workflowID, both timers are considered the same.
		/// </summary>
		/// <param name="bucket">The name of the timer</param>
		/// <param name="workflowID">The uniquie identifier of the workflow currently being timed.</param>
		public string CreateMetricIdentifier(string bucket, string workflowID)
		{
			// A null `workflowID` formats as empty, so "Import" with null and "Import" with ""
			// give the same key, "Import|".
			return String.Format("{0}|{1}", bucket, workflowID);
		}

		/// <summary>
		/// This is a value type, but `Stopwatch` is a reference, so copies of a tracker share and
		/// stop the same stopwatch.
		/// </summary>
		internal struct TrackedMetric
		{
			public readonly string Bucket;
			public readonly Guid WorkspaceGuid;
			public readonly Guid ClientDomainGuid;
			public readonly string WorkflowID;
			public readonly MetricTargets MetricTarget;
			public readonly Stopwatch Stopwatch;

			// If no stopwatch, starts the stopwatch on creation
			public TrackedMetric(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID) : this (bucket, workspaceGuid, clientDomainGuid, workflowID, Stopwatch.StartNew())
			{
			}

			/// <summary>
			/// The supplied stopwatch is stored as is; it is not started here.
			/// </summary>
			internal TrackedMetric(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, Stopwatch stopwatch)
			{
				this.Bucket = bucket;
				this.WorkspaceGuid = workspaceGuid;
				this.ClientDomainGuid = clientDomainGuid;
				this.WorkflowID = workflowID;
				this.MetricTarget = MetricTargets.Timer;
				this.Stopwatch = stopwatch;
			}

			public double StopAndGetElapsedMs()
			{
				Stopwatch.Stop();
				// `ElapsedMilliseconds` truncates to whole milliseconds, so 1234.9 ms elapsed
				// reports 1234.
				return Stopwatch.ElapsedMilliseconds;
			}
		}
		#endregion

		#region IDisposable Support

		protected virtual void Dispose(bool disposing)
		{
			// Logged on every call, including repeated ones, because it comes before the disposed
			// check.
			_logger.LogVerbose("MetricsCollector disposing");

			if (_disposed)
			{
				return;
			}

			// With `disposing` false, the queue is left alone, but the collector is still marked
			// disposed below.
			if (disposing && Queue != null)
			{
				Queue.Stop();
				Queue.Dispose();
			}

			// Set only after teardown, so if `Stop` or `Dispose` throws, the flag stays false and
			// a later call tries again.
			_disposed = true;
		}

		// This code added to correctly implement the disposable pattern.
		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose(true);
		}

		#endregion

	}
}
