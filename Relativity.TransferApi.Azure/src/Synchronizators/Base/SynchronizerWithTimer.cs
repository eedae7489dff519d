/*
 * Rate-limits work with two budgets that share one limit. The first is slots held at the same
 * time, which come back when the returned handle is disposed. The second is slots granted per
 * second, which a timer resets each second and which are not given back on release. AcquireAsync
 * grants at once when both budgets allow and otherwise queues the request; Release and the timer
 * tick then grant queued requests in first-in, first-out order. The queue lock guards slot counts
 * and the queue, and _TIMER_LOCKER guards the per-second count; where both are taken, the queue
 * lock comes first.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Relativity.TransferApi.Azure.Interfaces.Synchronizators.Base;
using Serilog;
using ISynchronizer =
	Relativity.TransferApi.Azure.Interfaces.Synchronizators.Base.ISynchronizer;
using Timer = System.Timers.Timer;

namespace Relativity.TransferApi.Azure.Synchronizators.Base
{
	internal class SynchronizerWithTimer : ISynchronizer
	{
		/// <summary>
		/// Handle given to a caller; disposing it returns its slots to the concurrent budget
		/// through Release, but not to the per-second count.
		/// </summary>
		internal class SynchronizerWithTimerAcquiredResource : IDisposable
		{
			private readonly SynchronizerWithTimer _synchronizer;
			private readonly long acquiredSlots;

			public SynchronizerWithTimerAcquiredResource(SynchronizerWithTimer synchronizer, long acquiredSlots)
			{
				_synchronizer = synchronizer;
				this.acquiredSlots = acquiredSlots;
			}

			public void Dispose()
			{
				_synchronizer.Release(acquiredSlots);
			}
		}

		private record Queuer(long SlotsToAcquire, TaskCompletionSource<IDisposable> TaskCompletionSource);

		private long _limit;
		private long _slotsAvailable;
		private static Timer _timer;
		private static readonly object _TIMER_LOCKER = new();
		private readonly ILogger _logger;
		private readonly Queue<Queuer> queue = new();

		public SynchronizerWithTimer(long initialLimit, ILogger logger)
		{
			_timer = new Timer(1_000);  // every second
			_timer.Elapsed += OnTimedEvent;
			_timer.Enabled = true;
			_logger = logger;

			// _limit is still 0 here, so the difference added to _slotsAvailable is the whole
			// initial limit.
			SetLimit(initialLimit);
		}

		public virtual Task<IDisposable> AcquireAsync(
			long slotsToAcquire,
			CancellationToken cancellationToken)
		{
			lock (queue)
			{
				// Both budgets must cover the request: with limit 10, 6 slots available and 7 used
				// this second, a request for 4 is queued because 7 + 4 exceeds 10.
				if (_slotsAvailable >= slotsToAcquire && (_usedSlotsInInterval + slotsToAcquire <= _limit))
				{
					_slotsAvailable -= slotsToAcquire;
					lock (_TIMER_LOCKER)
					{
						_usedSlotsInInterval += slotsToAcquire;
					}

					return Task.FromResult<IDisposable>(new SynchronizerWithTimerAcquiredResource(this, slotsToAcquire));
				}

				var queuer = new Queuer(slotsToAcquire, new TaskCompletionSource<IDisposable>());
				// Cancellation only marks the task cancelled; the entry stays in the queue until
				// Release reaches it.
				var cancellationCallback = cancellationToken.Register(() =>
				{
					queuer.TaskCompletionSource.TrySetCanceled(cancellationToken);
				});

				// Disposes the registration once the task ends in any way, so a granted or
				// cancelled waiter no longer holds a callback on the token.
				queuer.TaskCompletionSource.Task.ContinueWith(_ => cancellationCallback.Dispose());

				queue.Enqueue(queuer);
				return queuer.TaskCompletionSource.Task;
			}
		}

		internal virtual void Release(long slotsToRelease)
		{
			lock (queue)
			{
				_slotsAvailable += slotsToRelease;
				// Only the head is checked, so a large request at the front holds back smaller
				// ones behind it.
				while (queue.Count > 0 && _slotsAvailable >= queue.Peek().SlotsToAcquire)
				{
					// Holds the queue lock while it waits for the timer to reset the per-second
					// count; the reset can still run because it takes only _TIMER_LOCKER.
					while (!CanUseMoreSlotsInCurrentInterval(queue.Peek().SlotsToAcquire))
					{
						// wait for next interval
					}

					var queuer = queue.Dequeue();
					_slotsAvailable -= queuer.SlotsToAcquire;

					lock (_TIMER_LOCKER)
					{
						_usedSlotsInInterval += queuer.SlotsToAcquire;
					}

					var result = new SynchronizerWithTimerAcquiredResource(this, queuer.SlotsToAcquire);
					// A queuer cancelled meanwhile is not granted, and its slots are given back.
					if (!queuer.TaskCompletionSource.TrySetResult(result))
					{
						_slotsAvailable += queuer.SlotsToAcquire;
						lock (_TIMER_LOCKER)
						{
							_usedSlotsInInterval = Math.Max(0, _usedSlotsInInterval - queuer.SlotsToAcquire);
						}
					}
				}
			}
		}

		internal bool CanUseMoreSlotsInCurrentInterval(long slotsToAcquire)
		{
			lock (_TIMER_LOCKER)
			{
				long availableSlots = _limit - _usedSlotsInInterval;
				// With limit 10 and 7 used, 3 slots remain: a request for 3 passes and a request
				// for 4 does not.
				bool result = _usedSlotsInInterval < _limit && availableSlots >= slotsToAcquire;

				return result;
			}
		}

		private long _usedSlotsInInterval = 0;

		private void OnTimedEvent(object source, ElapsedEventArgs e)
		{
			lock (_TIMER_LOCKER)
			{
				_usedSlotsInInterval = 0;
			}

			// Release(0) returns no slots but rechecks the queue, so waiters held back only by the
			// last second's count are granted.
			Release(0);
		}

		public void SetLimit(long newLimit)
		{
			// Limits of 0 or 1 are logged and rejected before anything changes.
			if (newLimit <= 1)
			{
				string message = "Limit on synchronizer cannot be less or equals 1";
				var exception = new ArgumentOutOfRangeException(nameof(newLimit), message);
				_logger.Error(exception, message);
				throw exception;
			}

			lock (queue)
			{
				// Shifts available slots by the change, so held slots stay counted: limit 10 with
				// 4 available raised to 20 gives 14, and lowered to 5 gives -1, which is clamped
				// to 0.
				long limitDifference = newLimit - _limit;

				_limit = newLimit;
				_slotsAvailable += limitDifference;

				if (_slotsAvailable < 0)
				{
					_slotsAvailable = 0;
					_logger.Information("On setting new limit, available slots were less than 0, setting to 0");
				}
			}
		}

		public long Limit
		{
			get => _limit;
		}

		public long QueueCount
		{
			get
			{
				lock (queue)
				{
					return queue.Count;
				}
			}
		}

		public long SlotsAvailable
		{
			get
			{
				lock (queue)
				{
					return _slotsAvailable;
				}
			}
		}

		public long SlotsUsed
		{
			get
			{
				lock (queue)
				{
					// Slots held by undisposed handles, derived from the limit.
					return _limit - _slotsAvailable;
				}
			}
		}
	}
}
