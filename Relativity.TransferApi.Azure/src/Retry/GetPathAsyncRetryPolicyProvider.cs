/*
 * Builds an asynchronous Polly policy that retries an operation only when it fails with a
 * SocketException whose error code is ConnectionReset; any other exception propagates at once.
 * Each retry waits for the next interval in order and logs a warning. Once the intervals run out,
 * the last exception is rethrown.
 */
using System;
using System.Net.Sockets;
using Polly;
using Relativity.TransferApi.Core.Interfaces.Retry;
using Serilog;

namespace Relativity.TransferApi.Azure.Retry
{
	/// <summary>
	/// Retry policy for GetPath storage operations
	/// </summary>
	internal class GetPathAsyncRetryPolicyProvider : IAsyncRetryPolicyProvider
	{
		private readonly ILogger _logger;
		private readonly TimeSpan[] _intervals;

		/// <summary>
		/// Three retries after 1, 2 and 3 seconds, about 6 seconds of waiting in all.
		/// </summary>
		private static readonly TimeSpan[] _DEFAULT_INTERVALS = {
			TimeSpan.FromSeconds(1),
			TimeSpan.FromSeconds(2),
			TimeSpan.FromSeconds(3)
		};

		public GetPathAsyncRetryPolicyProvider(TimeSpan[] intervals, ILogger logger)
		{
			_intervals = intervals;
			_logger = logger;
		}

		public GetPathAsyncRetryPolicyProvider(ILogger logger)
			: this(_DEFAULT_INTERVALS, logger)
		{
		}

		/// <inheritdoc/>
		public IAsyncPolicy Create()
		{
			IAsyncPolicy policy = Policy
				.Handle<SocketException>(ex => ex.SocketErrorCode == SocketError.ConnectionReset)
				.WaitAndRetryAsync(
					_intervals,
					onRetry: (_, __, retryAttempt, ___) => LogRetry(retryAttempt)
				);

			return policy;
		}

		private void LogRetry(int retryAttempt)
		{
			_logger.Warning($"Failed to enumerate path. Connection was closed by peer. Retrying attempt {retryAttempt}/{_intervals.Length}.");
		}
	}
}
