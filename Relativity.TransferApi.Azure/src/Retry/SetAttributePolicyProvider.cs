/*
 * Builds a synchronous Polly policy that reruns an action on any IOException, including its
 * subclasses. It waits for each interval in turn and logs every retry to the logger passed to
 * Create. After the last interval, the exception is rethrown.
 */
using System;
using System.IO;
using Polly;
using Relativity.TransferApi.Core.Interfaces.Retry;
using Serilog;

namespace Relativity.TransferApi.Azure.Retry
{
	/// <summary>
	/// Retry policy for setting attributes of local files
	/// </summary>
	internal class SetAttributePolicyProvider : ISetAttributePolicyProvider
	{
		private readonly TimeSpan[] _intervals;

		/// <summary>
		/// The defaults give three retries, after 10 ms, 500 ms and 5 s.
		/// </summary>
		private static readonly TimeSpan[] _SET_ATTRIBUTES_RETRY_INTERVALS = {
			TimeSpan.FromMilliseconds(10),
			TimeSpan.FromMilliseconds(500),
			TimeSpan.FromSeconds(5)
		};

		public SetAttributePolicyProvider(TimeSpan[] intervals)
		{
			_intervals = intervals;
		}

		public SetAttributePolicyProvider() : this(_SET_ATTRIBUTES_RETRY_INTERVALS)
		{
		}

		public ISyncPolicy Create(ILogger logger)
		{
			ISyncPolicy policy = Policy
				.Handle<IOException>()
				.WaitAndRetry(
					_intervals,
					onRetry: (exception, _, retryCount, context) => OnRetry(exception, retryCount, logger)
				);

			return policy;
		}

		private void OnRetry(Exception ex, int retryCount, ILogger logger)
		{
			logger.Warning(ex, $"Failed to set attribute for local file. Attempt: {retryCount}/{_intervals.Length}");
		}
	}
}
