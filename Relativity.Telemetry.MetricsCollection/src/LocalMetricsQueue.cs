/*
 * Collects telemetry metrics in memory and hands them to a BatchManager, which sends them on
 * through an IMetricsCollectionManager. Counters are summed and timers are aggregated per
 * BucketKey in concurrent dictionaries. A periodic Timer calls FlushSnapshot, which turns those
 * totals into metrics stamped to the whole second and enqueues them on the BatchManager, whose own
 * loop does the sending. The timer stays idle until Start (or StartNew) runs, and settings such as
 * flush timeout, batch size and the SUM white list come from LocalQueueConfigurationManager.
 * Disposal, also triggered by domain unload, process exit or a terminating unhandled exception,
 * stops the timer, does a last flush and disposes the BatchManager.
 */
using kCura.Vendor.Castle.Core.Internal;
using Relativity.Logging;
using Relativity.Services.DataContracts.DTOs.MetricsCollection;
using Relativity.Telemetry.MetricsCollection.Queue;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BucketKey = Relativity.Services.DataContracts.DTOs.MetricsCollection.BucketKey;

namespace Relativity.Telemetry.MetricsCollection
{
	/// <summary>
	/// Automatically queues up metrics and sends them to the service hosted telemetry endpoints
	/// </summary>
	public class LocalMetricsQueue : ILocalMetricsQueue, IDisposable
	{
		/// <summary>
		/// Receives uncounted metrics directly from LogMetric and the aggregated ones from
		/// FlushSnapshot.
		/// </summary>
		internal readonly BatchManager BatchManager;
		/// <summary>
		/// Running counter sums per key; entries are only reduced after a flush, never removed.
		/// </summary>
		private readonly ConcurrentDictionary<BucketKey, long> _counterBucket = new ConcurrentDictionary<BucketKey, long>();
		private readonly ConcurrentDictionary<BucketKey, TimerAggregator> _timerBucket = new ConcurrentDictionary<BucketKey, TimerAggregator>();
		private readonly Timer _periodicFlushTimer;
		/// <summary>
		/// Set under _flushLock and cleared in FlushSnapshot's finally, so a timer callback and
		/// CloseAndFlush never flush at the same time.
		/// </summary>
		private bool _flushing;
		/// <summary>
		/// Set once by CloseAndFlush under _stateLock; a second disposal path sees it and returns.
		/// </summary>
		private bool _disposing;
		private bool _disposed;
		internal static readonly TimeSpan ConfigTimeout = TimeSpan.FromSeconds(5);

		private static readonly string _METHOD_NAME = "MethodName";

		private static readonly string _FLUSH_SNAPSHOT = "FlushSnapshot";

		private static readonly string _UNHANDLED = "Unhandled Exception in LocalMetricsQueue.";

		private ILog _logger = Log.Logger.ForContext<LocalMetricsQueue>();

		private readonly LocalQueueConfigurationManager _configManager;

		/// <summary>
		/// Gets the current flush timeout.
		/// </summary>
		public int FlushTimeout => _configManager.FlushTimeout;

		public MetricsRegulator SUMRegulator => _configManager.SUMRegulator;

		public MetricsRegulator APMRegulator => _configManager.APMRegulator;

		public int BatchSize => _configManager.BatchSize;

		public string StatsDHostAddress => _configManager.StatsDHostAddress;

		public int StatsDPort => _configManager.StatsDPort;

		public bool IsStarted { get; private set; }

		/// <summary>
		/// Serializes start, stop and disposal entry; _flushLock only guards the _flushing
		/// check-and-set.
		/// </summary>
		private readonly object _stateLock = new object();
		private readonly object _flushLock = new object();

		/// <summary>
		/// FlushTimeout is in seconds, so 30 becomes 30000 ms, used as both due time and period:
		/// the first flush comes one full interval after this call, and calling again restarts the
		/// countdown.
		/// </summary>
		internal void StartOrResetPeriodicFlushTimer()
		{
			long delay = FlushTimeout * 1000;
			_periodicFlushTimer.Change(delay, delay);
		}

		public static LocalMetricsQueue StartNew(IMetricsCollectionManager manager)
		{
			var queue = new LocalMetricsQueue(manager);
			queue.Start();
			return queue;
		}

		public LocalMetricsQueue(IMetricsCollectionManager manager)
		{
			// Batch size is read through a delegate, so each batch uses the current configured
			// value instead of the one at construction.
			BatchManager = new BatchManager(manager, _logger, () => BatchSize);
			_configManager = new LocalQueueConfigurationManager(manager);
			// Only reschedules while started, so a timeout change during a stop does not restart
			// flushing.
			_configManager.FlushTimeoutChanged += (source, args) =>
			{
				if (this.IsStarted)
				{
					this.StartOrResetPeriodicFlushTimer();
				}
			};
			// This constructor leaves the timer with an infinite due time, so nothing fires until
			// StartOrResetPeriodicFlushTimer.
			_periodicFlushTimer = new Timer(s => { FlushSnapshot(); });

			// These handlers are removed again in CloseAndFlush; a non-terminating unhandled
			// exception is ignored by the handler.
			AppDomain.CurrentDomain.DomainUnload += OnAppDomainUnloading;
			AppDomain.CurrentDomain.ProcessExit += OnAppDomainUnloading;
			AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnloading;
		}

		/// <summary>
		/// Starts the flush timers
		/// </summary>
		public void Start()
		{
			_logger.LogDebug("Starting LocalMetricsQueue");
			_configManager.Start();
			StartFlushTimers();
		}

		public void StartFlushTimers()
		{
			lock (_stateLock)
			{
				// BatchManager.Start does nothing if its loop already runs, so repeated calls only
				// reset the timer.
				_logger.LogVerbose("Starting Timers to flush metrics.");
				this.StartOrResetPeriodicFlushTimer();
				this.BatchManager.Start();
				this.IsStarted = true;
			}
		}

		/// <summary>
		/// Stops the flush timers
		/// </summary>
		public void Stop()
		{
			_logger.LogDebug("Stopping LocalMetricsQueue");
			_configManager.Stop();
			StopFlushTimers();
		}

		public void StopFlushTimers()
		{
			lock (_stateLock)
			{
				_logger.LogVerbose("Stopping Timers to flush metrics.");
				IsStarted = false;
				// Disables further callbacks; a callback already running is not waited for here.
				_periodicFlushTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
				BatchManager.Stop();
			}
		}

		/// <summary>
		/// Counters and timers are added up here and sent only at the next flush; gauges,
		/// histograms, meters, sets and point-in-time values go straight to the batch queue. Metrics aimed at neither All
		/// nor SUM are dropped, and so are unlisted buckets while the white list is on.
		/// </summary>
		public void LogMetric(Services.DataContracts.DTOs.MetricsCollection.Metric metric, bool isWhiteListEnabled = true)
		{
			_logger.LogVerbose("LogMetric : {@metric}", metric);
			bool isInValidRange = (metric.MetricTarget == MetricTargets.All || metric.MetricTarget == MetricTargets.SUM);
			// Passing false skips only the white list; the target check still applies.
			if (isWhiteListEnabled)
				isInValidRange = isInValidRange && (SUMRegulator.IsWhiteListed(metric.Bucket));

			if (isInValidRange)
			{
				switch (metric.MetricType)
				{
					case MetricTypes.Counter:
						var keyCount = metric.GetBucketKey();
						this._counterBucket.AddOrUpdate(keyCount, (long)metric.Value, (k, v) => v + (long)metric.Value);
						break;

					case MetricTypes.Timer:
						var keyTimer = metric.GetBucketKey();
						// The first value creates the aggregator, and each later value replaces it
						// with whatever Update returns.
						this._timerBucket.AddOrUpdate(keyTimer, (k) => new TimerAggregator((double)metric.Value), (k, v) => v.Update((double)metric.Value));
						break;

					// A MetricType not named in any case falls through the switch and is dropped.
					case MetricTypes.Gauge:
					case MetricTypes.Histogram:
					case MetricTypes.Meter:
					case MetricTypes.Set:
					case MetricTypes.PointInTimeString:
					case MetricTypes.PointInTimeInteger:
					case MetricTypes.PointInTimeFloat:
						this.BatchManager.AddMetric(metric);
						break;
				}
			}
		}

		public void FlushSnapshot()
		{
			// The check and set are atomic, so a caller arriving during a flush returns at once
			// and its data waits for the next flush.
			lock (_flushLock)
			{
				if (_flushing)
				{
					return;
				}
				_flushing = true;
			}

			try
			{
				var logger = _logger.ForContext(_METHOD_NAME, _FLUSH_SNAPSHOT);

				logger.LogDebug("Flushing Snapshot");
				var now = DateTimeOffset.Now;
				// Cuts off sub-second parts, for example 12:00:05.730 becomes 12:00:05, so every
				// metric from one flush shares a timestamp.
				var timestamp = new DateTimeOffset(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Offset);
				List<Services.DataContracts.DTOs.MetricsCollection.Metric> AllMetricData = new List<Services.DataContracts.DTOs.MetricsCollection.Metric>();
				if (this._counterBucket.Count > 0)
				{
					logger.LogVerbose("Counter Bucket count {count}", this._counterBucket.Count);
					List<Services.DataContracts.DTOs.MetricsCollection.Metric> counterMetricData = new List<Services.DataContracts.DTOs.MetricsCollection.Metric>();
					foreach (var item in this._counterBucket)
					{
						// Keys at zero, with nothing new since the last flush, send nothing.
						if (this._counterBucket[item.Key] > 0)
						{
							// If the counter read as 5 and LogMetric adds 2 before the
							// subtraction, 5 is sent and 2 remains for the next flush.
							var key = item.Key;
							var counterMetric = new Services.DataContracts.DTOs.MetricsCollection.Metric
							{
								Timestamp = timestamp,
								MetricType = MetricTypes.Counter,
								Bucket = key.Bucket,
								WorkspaceGuid = key.WorkspaceGuid,
								ClientDomainGuid = key.ClientDomainGuid,
								WorkflowID = key.WorkflowID,
								Value = item.Value,
								MetricTarget = key.MetricTarget
							};
							counterMetricData.Add(counterMetric);
							// The sent amount is taken off the counter, which is not removed, so
							// its key stays in the dictionary and later calls keep adding to it.
							this._counterBucket.AddOrUpdate(item.Key, 0, (k, v) => v - item.Value);
						}
					}
					AllMetricData.AddRange(counterMetricData);
				}

				if (this._timerBucket.Count > 0)
				{
					logger.LogVerbose("Timer Bucket count {count}", this._timerBucket.Count);
					// Timers with no recorded values are skipped; the rest send the value
					// FlushAverage returns.
					var timerMetricData = this._timerBucket
					   .Where(kvp => kvp.Value.NumValues > 0)
					   .Select(kvp => new { bucketKey = kvp.Key, kvp })
					   .Select(k => new Services.DataContracts.DTOs.MetricsCollection.Metric
					   {
						   Timestamp = timestamp,
						   MetricType = MetricTypes.Timer,
						   Bucket = k.bucketKey.Bucket,
						   WorkspaceGuid = k.bucketKey.WorkspaceGuid,
						   ClientDomainGuid = k.bucketKey.ClientDomainGuid,
						   WorkflowID = k.bucketKey.WorkflowID,
						   Value = k.kvp.Value.FlushAverage(),
						   MetricTarget = k.bucketKey.MetricTarget
					   }
					   ).ToList();
					AllMetricData.AddRange(timerMetricData);
				}


				if (AllMetricData.Count > 0)
				{
					logger.LogVerbose("All Metric Data count {count}", AllMetricData.Count);
					// An enqueue failure is logged and swallowed, so the timer callback never
					// throws.
					try
					{
						foreach (var metric in AllMetricData)
						{
							this.BatchManager.AddMetric(metric);
						}
						AllMetricData.Clear();
					}
					catch (Exception e)
					{
						logger.LogError(e, _UNHANDLED);
					}
				}
			}
			finally
			{
				// Cleared even after an exception, otherwise every later flush would return early.
				_flushing = false;
			}
		}

		private void OnAppDomainUnloading(object sender, EventArgs args)
		{
			_logger.LogVerbose("App Domain Unloading");
			// A non-terminating unhandled exception leaves the queue running.
			if (args is UnhandledExceptionEventArgs exceptionArgs && !exceptionArgs.IsTerminating)
				return;

			if (!_disposed && !_disposing)
			{
				Dispose();
			}
		}

		/// <summary>
		/// The order matters: the timer is disposed and any running callback awaited before the
		/// final FlushSnapshot, because a flush still in progress would make that last call return
		/// without flushing.
		/// </summary>
		private void CloseAndFlush()
		{
			_logger.LogVerbose("Close And Flush");
			lock (_stateLock)
			{
				if (_disposing)
				{
					return;
				}
				_disposing = true;
			}

			AppDomain.CurrentDomain.DomainUnload -= OnAppDomainUnloading;
			AppDomain.CurrentDomain.ProcessExit -= OnAppDomainUnloading;
			AppDomain.CurrentDomain.UnhandledException -= OnAppDomainUnloading;

			var waitHandle = new ManualResetEvent(initialState: false);
			// Dispose(WaitHandle) returns false if the timer was already disposed, in which case
			// the handle is never signalled and waiting would block.
			if (_periodicFlushTimer.Dispose(waitHandle))
			{
				waitHandle.WaitOne();
			}
			waitHandle.Close();
			_configManager.Dispose();

			FlushSnapshot();
			// BatchManager.Dispose stops its loop and then sends whatever the final flush
			// enqueued.
			BatchManager.Dispose();
		}

		protected virtual void Dispose(bool disposing)
		{
			_logger.LogVerbose("Disposing");
			if (!_disposed)
			{
				if (disposing)
				{
					// With disposing false nothing is released; only the flag is set.
					CloseAndFlush();
				}

				_disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
		}
	}
}
