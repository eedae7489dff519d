/*
 * Awaits a task against a timer and throws TimeoutException when the timer finishes first.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Extensions
{
	internal static class TaskExtensions
	{
		public static async Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, TimeSpan timeout)
		{
			using (var cts = new CancellationTokenSource())
			{
				Task delay = Task.Delay(timeout, cts.Token);
				// On timeout the original task is not cancelled and keeps running; only the caller
				// stops waiting.
				if (await Task.WhenAny(task, delay).ConfigureAwait(false) != task)
				{
					throw new TimeoutException($"Task timed out after {timeout}");
				}

				// Cancelling stops the pending delay; awaiting the finished task again returns its
				// result or rethrows its exception, which WhenAny does not do.
				cts.Cancel();
				return await task.ConfigureAwait(false);
			}
		}

		public static async Task TimeoutAfter(this Task task, TimeSpan timeout)
		{
			using (var cts = new CancellationTokenSource())
			{
				Task delay = Task.Delay(timeout, cts.Token);
				if (await Task.WhenAny(task, delay).ConfigureAwait(false) != task)
				{
					throw new TimeoutException($"Task timed out after {timeout}");
				}

				cts.Cancel();
				await task.ConfigureAwait(false);
			}
		}
	}
}
