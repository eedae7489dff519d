using System;
using System.Threading;

namespace Relativity.Telemetry.MetricsCollection
{
	/// <summary>
	/// This class provides naive counter and observes the value.
	/// </summary>
	public class CounterObserver : IDisposable
	{
		// It must be thread safely
		private int _counter;
		/// <summary>
		/// The handle is signalled exactly when the counter is zero. It starts set, so
		/// WaitUntilEmpty returns at once on a new instance.
		/// </summary>
		private readonly ManualResetEvent _counterZeroHandle;

		private bool _disposed;

		private bool _isOpen;

		/// <summary>
		/// Gets actual counter value.
		/// </summary>
		public int Counter => _counter;

		public bool IsOpen => _isOpen;

		private readonly object _stateLock = new object();

		public CounterObserver()
		{
			_counterZeroHandle = new ManualResetEvent(true);
			_isOpen = true;
		}

		/// <summary>
		/// Increments the counter.
		/// </summary>
		/// <returns>If true, the counter was incremented successfully. False if the counter is closed.</returns>
		public bool TryIncrement()
		{
			lock (_stateLock)
			{
				if (!_isOpen)
				{
					return false;
				}

				++_counter;
				// Reset runs under the same lock as the Set in Decrement, so the handle state
				// always matches the counter.
				_counterZeroHandle.Reset();
			}

			return true;
		}

		/// <summary>
		/// Decrements the counter.
		/// </summary>
		public void Decrement()
		{
			lock (_stateLock)
			{
				// The counter is clamped at zero. An extra Decrement leaves it at 0 instead of
				// going negative.
				_counter = _counter > 0 ? _counter - 1 : 0;

				// The handle may already be disposed, so Set must not be called once _disposed is
				// true.
				if (_counter == 0 && !_disposed)
				{
					_counterZeroHandle.Set();
				}
			}
		}

		public void Close()
		{
			lock (_stateLock)
			{
				// Close only stops new increments. Waiters still block until the outstanding count
				// reaches zero.
				_isOpen = false;
			}
		}

		/// <summary>
		/// Blocks thread execution until the counter reaches 0.
		/// If the counter is already empty, this method will not block.
		/// </summary>
		public void WaitUntilEmpty()
		{
			// _disposed is read without the lock, so Dispose can happen right after this check.
			// The catch below handles that case.
			if (_disposed)
			{
				return;
			}

			try
			{
				_counterZeroHandle.WaitOne();
			}
			catch (ObjectDisposedException)
			{
				// Method has been disposed since
				// last check -> do nothing
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			lock (_stateLock)
			{
				if (disposing && !_disposed)
				{
					// Close takes _stateLock again. This works because Monitor locks are
					// reentrant.
					Close();

					_disposed = true;

					// Set before Dispose, so any thread already blocked in WaitUntilEmpty is
					// released rather than left waiting on a closed handle.
					_counterZeroHandle.Set();
					_counterZeroHandle.Dispose();
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}
	}
}
