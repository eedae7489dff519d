using System;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace Relativity.TransferApi.Core.Utility
{
	/// <summary>
	/// Runs a callback again and again with the given interval between runs, from Start until the
	/// token given to Start is cancelled or the timer is disposed. A failing run is logged and the
	/// next one still comes.
	/// </summary>
	internal sealed class PeriodicTimer : IAsyncDisposable
	{
		private readonly Func<CancellationToken, Task> _callback;
		private readonly ILogger _logger;
		private readonly object _sync = new object();
		private CancellationTokenSource _cancellation;
		private Task _loop;

		public PeriodicTimer(Func<CancellationToken, Task> callback, ILogger logger)
		{
			_callback = callback;
			_logger = logger;
		}

		public bool IsRunning
		{
			get
			{
				lock (_sync)
				{
					return _loop != null && !_loop.IsCompleted;
				}
			}
		}

		public void Start(TimeSpan interval, CancellationToken cancellationToken)
		{
			lock (_sync)
			{
				if (_loop != null && !_loop.IsCompleted)
				{
					return;
				}

				_cancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
				CancellationToken token = _cancellation.Token;
				_loop = Task.Run(() => RunAsync(interval, token));
			}
		}

		public async ValueTask DisposeAsync()
		{
			Task loop;
			lock (_sync)
			{
				_cancellation?.Cancel();
				loop = _loop;
			}

			if (loop != null)
			{
				await loop.ConfigureAwait(false);
			}

			_cancellation?.Dispose();
		}

		private async Task RunAsync(TimeSpan interval, CancellationToken cancellationToken)
		{
			while (!cancellationToken.IsCancellationRequested)
			{
				try
				{
					await Task.Delay(interval, cancellationToken).ConfigureAwait(false);
					await _callback(cancellationToken).ConfigureAwait(false);
				}
				catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
				{
					return;
				}
				catch (Exception ex)
				{
					_logger.Warning(ex, "The periodic operation failed; it runs again after the next interval.");
				}
			}
		}
	}
}
