/*
 * Runs a delegate again and again until it succeeds or a caller-supplied predicate refuses another
 * attempt. Execute blocks the thread between attempts, and ExecuteAsync awaits a delay instead.
 * Both take the attempt number and the exception for retryWhen and waitTime, and can log each
 * retry. The defaults retry only exceptions for which IsSqlDeadLockException returns true, and
 * wait a random 500 to 2499 ms.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace VELMELIA.GenUtils.Sql.InternalUtility
{
	internal static class Retryable
	{
		private const int DefaultAttemptCount = 3;
		private static readonly Random RandomProvider = new Random();

		/// <summary>
		/// i is the number of the attempt that just failed, so the action runs at most three times:
		/// after attempts 1 and 2 it retries, and after attempt 3 it rethrows.
		/// </summary>
		internal static readonly Func<int, Exception, bool> DefaultRetryEvaluator = (i, ex) => ex.IsSqlDeadLockException() && i < DefaultAttemptCount;
		internal static readonly Func<int, Exception, int> DefaultWaitTimeProvider = (i, ex) => RandomProvider.Next(500, 2500);

		public static TResult Execute<TResult>(Func<TResult> action, Func<int, Exception, bool> retryWhen, Func<int, Exception, int> waitTime, Action<string> logRetry)
		{
			if (action == null) throw new ArgumentNullException("action");
			if (retryWhen == null) throw new ArgumentNullException("retryWhen");
			if (waitTime == null) throw new ArgumentNullException("waitTime");

			int i = 0;

			while (true)
			{
				// The counter goes up before each call, so the first failure passes 1 to retryWhen
				// and waitTime.
				i++;
				try
				{
					return action();
				}
				catch (Exception ex)
				{
					if (retryWhen(i, ex) == false)
					{
						// A bare throw keeps the original stack trace.
						throw;
					}
					if (logRetry != null)
					{
						logRetry(GetLogMessage(i, ex));
					}
					Thread.Sleep(waitTime(i, ex));
				}
			}
		}

		public static async Task<TResult> ExecuteAsync<TResult>(
			Func<Task<TResult>> action,
			Func<int, Exception, bool> retryWhen,
			Func<int, Exception, int> waitTime,
			Action<string> logRetry)
		{
			if (action == null) throw new ArgumentNullException("action");
			if (retryWhen == null) throw new ArgumentNullException("retryWhen");
			if (waitTime == null) throw new ArgumentNullException("waitTime");

			int i = 0;

			while (true)
			{
				i++;
				try
				{
					return await action().ConfigureAwait(continueOnCapturedContext: false);
				}
				catch (Exception ex)
				{
					if (retryWhen(i, ex) == false)
					{
						throw;
					}
					if (logRetry != null)
					{
						logRetry(GetLogMessage(i, ex));
					}
					await Task.Delay(waitTime(i, ex)).ConfigureAwait(continueOnCapturedContext: false);
				}
			}
		}

		/// <summary>
		/// The StackTrace is captured here, inside the retry loop, so it shows who called Execute
		/// or ExecuteAsync.
		/// </summary>
		private static string GetLogMessage(int i, Exception ex)
		{
			return string.Format(
				"Encountered a retryable exception, retrying...  Attempt {0}." +
				Environment.NewLine +
				"ERROR: {1}" +
				Environment.NewLine +
				"CALLER INFORMATION: {2}",
				i,
				ex,
				new StackTrace()
			);
		}
	}
}
