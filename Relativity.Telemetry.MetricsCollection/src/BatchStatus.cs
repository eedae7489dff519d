/*
 * Adapts batching to how flushes go. MarkBatch counts a flush and eases back-off by one step,
 * MarkComplete stores how many flushes the last cycle needed, and MarkFailure adds a back-off
 * step. The two getters turn this state into a timeout and a batch size.
 */
using System;

namespace Relativity.Telemetry.MetricsCollection
{
	public class BatchStatus
	{
		internal const int IDEAL_FLUSH_RATE = 2;

		internal static readonly TimeSpan MinTimeout = TimeSpan.FromMilliseconds(100);

		internal static readonly TimeSpan MaxTimeout = TimeSpan.FromSeconds(5);

		private TimeSpan _currentTimeout;
		private int _numFlushesToClear;
		private int _lastFlushesToClear;
		private int _batchSizeOffset;
		private readonly Func<int> _batchSize;
		// We should never back off more than 16.
		private const int _MAX_BACKOFF = 16;

		public BatchStatus(TimeSpan initialTimeout, Func<int> batchSize)
		{
			_currentTimeout = initialTimeout;
			_numFlushesToClear = 0;
			_lastFlushesToClear = 0;
			_batchSizeOffset = 0;
			_batchSize = batchSize;
		}

		public void MarkBatch()
		{
			_numFlushesToClear++;

			if (_batchSizeOffset > 0)
			{
				_batchSizeOffset--;
			}
		}

		public void MarkComplete()
		{
			_lastFlushesToClear = _numFlushesToClear;
			_numFlushesToClear = 0;
		}

		public void MarkFailure()
		{
			if (_batchSizeOffset < _MAX_BACKOFF)
			{
				_batchSizeOffset++;
			}
		}

		public TimeSpan BatchFlushTimeout
		{
			get
			{
				var currentTimeoutTicks = _currentTimeout.Ticks;
				// Each read rescales and stores the timeout by 2^(IDEAL_FLUSH_RATE - last flush
				// count), clamped to 100 ms–5 s. Three flushes turn 2 s into 1 s, and one flush
				// turns it into 4 s.
				var newTimeoutTicks = (long)Math.Max(Math.Min(Math.Pow(2, -1 * (_lastFlushesToClear - IDEAL_FLUSH_RATE)) * currentTimeoutTicks, MaxTimeout.Ticks),
					MinTimeout.Ticks);
				_currentTimeout = TimeSpan.FromTicks(newTimeoutTicks);

				return _currentTimeout;
			}
		}

		public int BatchSize()
		{
			// Halves the configured size once per back-off step and never returns less than 1, so
			// 500 with offset 3 gives 62.
			return Math.Max(_batchSize() >> _batchSizeOffset, 1);
		}
	}
}
