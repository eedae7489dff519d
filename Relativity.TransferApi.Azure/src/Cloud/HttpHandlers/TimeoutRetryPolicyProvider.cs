/*
 * Builds a Polly policy that retries only TransferTimeoutException, at once and up to the given
 * count, passing the exception, retry number and maximum to the callback; a count of 3 allows four
 * attempts in all.
 */
using System;
using Relativity.TransferApi.Azure.Interfaces.Cloud.HttpHandlers;
using Relativity.TransferApi.Interfaces.Exceptions;
using Polly;
using P = Polly.Policy;
using IP = Polly.IAsyncPolicy;

namespace Relativity.TransferApi.Azure.Cloud.HttpHandlers
{
	internal class TimeoutRetryPolicyProvider : ITimeoutRetryPolicyProvider
	{
		public IP Create(int maxRetryCountOnTimeout, Action<Exception, int, int> onRetry)
		{
			return P.Handle<TransferTimeoutException>()
					.RetryAsync(
						maxRetryCountOnTimeout,
						(exception, retryCount, context) => onRetry(exception, retryCount, maxRetryCountOnTimeout));
		}
	}
}
