/*
 * Buffers metrics in a FIFO queue plus a LIFO stack of metrics whose send failed, and sends them
 * in batches. A background task started by Start repeatedly calls BatchOutMetrics, which pulls
 * batches of up to the configured size, retrying failed metrics first, sends each synchronously
 * through LogMetricsAsync, then waits BatchStatus.BatchFlushTimeout. Stop cancels and waits for
 * that task; Dispose stops it and then runs one last drain on the calling thread.
 */
using kCura.Vendor.Castle.Core.Internal;
using Relativity.Logging;
using Relativity.Services.DataContracts.DTOs.MetricsCollection;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.Telemetry.MetricsCollection.Queue
{
	public class Batch
	{
		public readonly IEnumerable<Metric> Metrics;
		public readonly bool IsFull;

		/// <summary>
		/// Empty and marked full; BatchOutMetrics starts with this so a failure before the first
		/// GetBatch requeues nothing.
		/// </summary>
		public Batch() : this(Enumerable.Empty<Metric>().ToList(), true)
		{
		}

		public Batch(IEnumerable<Metric> metrics, bool isFull)
		{
			Metrics = metrics;
			IsFull = isFull;
		}
	}

	public class BatchManager : IDisposable
	{
		internal readonly ConcurrentQueue<Metric> FlushQueue = new ConcurrentQueue<Metric>();

		/// <summary>
		/// A stack, so the most recently failed metrics are retried first.
		/// </summary>
		internal readonly ConcurrentStack<Metric> ErroredMetrics = new ConcurrentStack<Metric>();

		private readonly ILog _logger;
		private readonly IMetricsCollectionManager _manager;

		private bool _disposed;

		private readonly BatchStatus _batchStatus;

		internal CancellationTokenSource CancellationSource;
		internal Task BatchOutThread;

		private readonly object _batchOutLock = new object();

		private static readonly string _METHOD_NAME = "Method Name";

		private static readonly string _UNHANDLED = "Unhandled Exception.";

		private static readonly TimeSpan _INITIAL_FLUSH_TIMEOUT = TimeSpan.FromSeconds(10);

		public BatchManager(IMetricsCollectionManager manager, ILog logger, Func<int> batchSize)
		{
			this._batchStatus = new BatchStatus(_INITIAL_FLUSH_TIMEOUT, batchSize);
			this._manager = manager;
			this._logger = logger.ForContext<BatchManager>();
		}

		public void Start()
		{
			lock (_batchOutLock)
			{
				// Only one loop exists at a time; Start is a no-op until Stop clears the source.
				if (CancellationSource == null)
				{
					CancellationSource = new CancellationTokenSource();
					BatchOutThread = Task.Run(async () =>
					{
						while (true)
						{
							CancellationSource.Token.ThrowIfCancellationRequested();

							BatchOutMetrics();

							// Cancellation ends the loop either by the throw above or by Delay
							// throwing TaskCanceledException, which Stop expects.
							await Task.Delay(_batchStatus.BatchFlushTimeout, CancellationSource.Token);
						}
					});
				}
			}
		}

		public void Stop()
		{
			lock (_batchOutLock)
			{
				try
				{
					CancellationSource?.Cancel();
					BatchOutThread?.Wait();
				}
				catch (TaskCanceledException)
				{
				}
				catch (Exception ex)
				{
					// Wait wraps the cancellation in an AggregateException; only other failures
					// are logged.
					if (!(ex is AggregateException) || !(ex.InnerException is TaskCanceledException))
					{
						_logger.ForContext(_METHOD_NAME, "Stop").LogWarning(ex, _UNHANDLED);
					}
				}

				// Cleared so a later Start can create a fresh loop.
				CancellationSource = null;
				BatchOutThread = null;
			}
		}

		public void AddMetric(Metric metric)
		{
			if (metric != null)
				FlushQueue.Enqueue(metric);
		}

		public void AddErroredMetrics(IEnumerable<Metric> erroredMetrics)
		{
			erroredMetrics.ForEach(ErroredMetrics.Push);
		}

		public Batch GetBatch()
		{
			var items = new List<Metric>();
			bool isFull = false;

			int batchSize = _batchStatus.BatchSize();

			// Errored batches are marked full whatever their size, so the loop comes back: with 3
			// errored and size 100, a batch of 3 goes out, then the next call reads the normal
			// queue.
			if (ErroredMetrics.Any())
			{
				Metric item;
				while (items.Count < batchSize && ErroredMetrics.TryPop(out item))
				{
					_logger.ForContext(_METHOD_NAME, "GetBatch").LogVerbose("Queuing metric {@metric} from the errored list", item);
					items.Add(item);
				}

				isFull = true;
			}
			else
			{
				Metric item;
				while (items.Count < batchSize && FlushQueue.TryDequeue(out item))
				{
					_logger.ForContext(_METHOD_NAME, "GetBatch").LogVerbose("Queuing metric {@metric}", item);
					items.Add(item);
				}

				// With size 100 and 250 queued, batches of 100 and 100 are full and 50 ends the
				// loop; with exactly 100, the following empty batch ends it, and PushMetrics skips
				// empty lists.
				isFull = items.Count >= batchSize;
			}

			return new Batch(items, isFull);
		}

		internal void PushMetrics(List<Metric> stats)
		{
			if (stats != null && stats.Any())
			{
				_logger.ForContext(_METHOD_NAME, "PushMetrics").LogDebug("Push Metrics, count = {totalMetricCount}", stats.Count);

				// Blocks the calling thread until the send finishes; a failure surfaces from Wait
				// as an AggregateException.
				var task = Task.Run(async () => await _manager.LogMetricsAsync(stats));
				task.ConfigureAwait(false);
				task.Wait();
			}
		}

		public void BatchOutMetrics()
		{
			Batch batch = new Batch();
			try
			{
				do
				{
					batch = GetBatch();
					PushMetrics(batch.Metrics.ToList());
					_batchStatus.MarkBatch();
				} while (batch.IsFull);
			}
			catch (Exception e)
			{
				// Validation failures are dropped rather than requeued and do not count as a
				// failure; other errors push the current batch back for retry, while later metrics
				// stay in the queue.
				if (!(e.InnerException is Relativity.Services.Exceptions.ValidationException))
				{
					AddErroredMetrics(batch.Metrics);
					_batchStatus.MarkFailure();
				}

				_logger.ForContext(_METHOD_NAME, "BatchOutMetrics").LogError(e, _UNHANDLED);
			}
			finally
			{
				_batchStatus.MarkComplete();
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			this._logger.ForContext(_METHOD_NAME, "Dispose").LogVerbose("Disposing");
			if (!_disposed)
			{
				if (disposing)
				{
					// Stopping first ensures the background loop is not sending while this final
					// drain runs.
					Stop();
					BatchOutMetrics();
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
