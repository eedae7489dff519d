using System;
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Serilog;

namespace Relativity.TransferApi.Core.Utility
{
	/// <summary>
	/// Runs two tasks side by side (a transfer and its enumeration or quality check) and returns
	/// both results.
	/// </summary>
	internal class TaskExecutor : ITaskExecutor
	{
		private readonly ILogger _logger;

		public TaskExecutor(ILogger logger)
		{
			_logger = logger;
		}

		public async Task<(T1, T2)> WhenEssentialAsync<T1, T2>(Func<CancellationToken, Task<T1>> first, Func<CancellationToken, Task<T2>> second, CancellationToken cancellationToken)
		{
			using var linkedSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
			Task<T1> firstTask = Task.Run(() => first(linkedSource.Token));
			Task<T2> secondTask = Task.Run(() => second(linkedSource.Token));

			Task finished = await Task.WhenAny(firstTask, secondTask).ConfigureAwait(false);
			if (finished.IsFaulted || finished.IsCanceled)
			{
				// One of them failed: the other is pointless, stop it and wait for it to end.
				_logger.Warning(finished.Exception?.GetBaseException(), "One of two essential tasks failed; cancelling the other.");
				linkedSource.Cancel();
				Task other = finished == firstTask ? secondTask : firstTask;
				try
				{
					await other.ConfigureAwait(false);
				}
				catch (Exception)
				{
					// The first failure is the one reported.
				}

				await finished.ConfigureAwait(false);
			}

			return (await firstTask.ConfigureAwait(false), await secondTask.ConfigureAwait(false));
		}

		public async Task<(T1, T2)> WhenBothAsync<T1, T2>(Func<CancellationToken, Task<T1>> first, Func<CancellationToken, Task<T2>> second, CancellationToken cancellationToken)
		{
			Task<T1> firstTask = Task.Run(() => first(cancellationToken));
			Task<T2> secondTask = Task.Run(() => second(cancellationToken));
			try
			{
				await Task.WhenAll(firstTask, secondTask).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				_logger.Warning(ex, "At least one of two tasks failed.");
				throw;
			}

			return (firstTask.Result, secondTask.Result);
		}
	}
}
