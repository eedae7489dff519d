/*
 * Wraps the SDK's ExponentialRetry in RetryPolicyBase, so its retry decisions also count the
 * network-timeout case that RetrySuitableCaseChecker recognizes. Without arguments it uses a
 * 4-second delta backoff and 3 attempts.
 */
using System;
using Microsoft.Azure.Storage.RetryPolicies;
using Serilog;

namespace Relativity.TransferApi.Azure.Cloud.Adapters.Policies
{
	internal class ExponentialRetryPolicy : RetryPolicyBase
	{
		private const int _DEFAULT_CLIENT_RETRY_COUNT = 3;

		private static readonly TimeSpan _DEFAULT_CLIENT_BACKOFF = TimeSpan.FromSeconds(4.0);

		private readonly TimeSpan _deltaBackOff;
		private readonly int _maxAttempts;

		public ExponentialRetryPolicy(ILogger logger) : this(_DEFAULT_CLIENT_BACKOFF, _DEFAULT_CLIENT_RETRY_COUNT, logger)
		{
		}

		public ExponentialRetryPolicy(TimeSpan deltaBackoff, int maxAttempts, ILogger logger) : base(new ExponentialRetry(deltaBackoff, maxAttempts), new RetrySuitableCaseChecker(), logger)
		{
			// The values are kept only so that ToString can describe the configuration.
			_deltaBackOff = deltaBackoff;
			_maxAttempts = maxAttempts;
		}

		/// <inheritdoc />
		public override string ToString()
		{
			return $"Exponential retry, deltaBackoff:{_deltaBackOff}, maxAttempts: {_maxAttempts}";
		}
	}
}
