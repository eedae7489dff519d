/*
 * Wraps the SDK's LinearRetry in RetryPolicyBase with RetrySuitableCaseChecker, so the
 * network-timeout case counts as retryable. Without arguments it waits 30 seconds between
 * attempts, for up to 3 attempts.
 */
using System;
using Microsoft.Azure.Storage.RetryPolicies;
using Serilog;

namespace Relativity.TransferApi.Azure.Cloud.Adapters.Policies
{
	internal class LinearRetryPolicy : RetryPolicyBase
	{
		private const int _DEFAULT_CLIENT_RETRY_COUNT = 3;

		private static readonly TimeSpan _DEFAULT_CLIENT_BACKOFF = TimeSpan.FromSeconds(value: 30.0);

		private readonly TimeSpan _deltaBackOff;
		private readonly int _maxAttempts;

		public LinearRetryPolicy(ILogger logger) : this(_DEFAULT_CLIENT_BACKOFF, _DEFAULT_CLIENT_RETRY_COUNT, logger)
		{
		}

		public LinearRetryPolicy(TimeSpan deltaBackoff, int maxAttempts, ILogger logger) : base(new LinearRetry(deltaBackoff, maxAttempts), new RetrySuitableCaseChecker(), logger)
		{
			// These copies exist only for ToString, because the wrapped LinearRetry holds the real
			// settings.
			_deltaBackOff = deltaBackoff;
			_maxAttempts = maxAttempts;
		}

		/// <inheritdoc />
		public override string ToString()
		{
			return $"Linear retry, deltaBackoff:{_deltaBackOff}, maxAttempts: {_maxAttempts}";
		}
	}
}
