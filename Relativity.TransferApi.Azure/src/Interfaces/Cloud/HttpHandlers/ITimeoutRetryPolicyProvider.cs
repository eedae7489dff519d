/*
 * Builds a Polly async retry policy for timeouts from a retry cap and a retry callback.
 */
using System;
using Polly;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.HttpHandlers
{
    internal interface ITimeoutRetryPolicyProvider
    {
        IAsyncPolicy Create(int maxRetryCountOnTimeout, Action<Exception, int, int> onRetry);
    }
}
