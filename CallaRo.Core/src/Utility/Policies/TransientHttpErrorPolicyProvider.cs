/*
 * Builds a combined HTTP retry policy: an outer retry for 503 responses with a fixed delay per
 * attempt wraps an inner retry for other transient errors with exponential delays. Callers can
 * override the exponential base and the 503 delay schedule.
 */
using System;
using System.Net.Http;
using Polly;
using CallaRo.Core.Interfaces.Utility;
using CallaRo.Core.Interfaces.Utility.Policies;
using ILogger = Serilog.ILogger;

namespace CallaRo.Core.Utility.Policies;

internal class TransientHttpErrorPolicyProvider : ITransientHttpErrorPolicyProvider
{
    /// <summary>
    /// A custom array needs at least four entries, because the 503 policy reads delays[retryAttempt
    /// - 1] for retries 1 to 4.
    /// </summary>
    private static readonly TimeSpan[] _DEFAULT_SERVICE_UNAVAILABLE_DELAYS = new TimeSpan[]
    {
        TimeSpan.FromSeconds(15),
        TimeSpan.FromSeconds(30),
        TimeSpan.FromSeconds(45),
        TimeSpan.FromSeconds(60)
    };

    private readonly int _exponentialBaseForSleepProvider;
    private readonly ILogger _logger;

    //delays to wait before each retry attempted after a service unavailable response.
    private readonly TimeSpan[] _serviceUnavailableDelays;
    
    public TransientHttpErrorPolicyProvider(ILogger logger, int exponentialBaseForSleepProvider = 3, TimeSpan[] serviceUnavailableDelays = null)
    {
        _logger = logger;
        _exponentialBaseForSleepProvider = exponentialBaseForSleepProvider;
        _serviceUnavailableDelays = serviceUnavailableDelays ?? _DEFAULT_SERVICE_UNAVAILABLE_DELAYS;
    }

    public IAsyncPolicy<HttpResponseMessage> Create()
    {
        IAsyncPolicy<HttpResponseMessage> serviceUnavailableRetryPolicy = RetryPolicies.OnServiceUnavailable(_logger, _serviceUnavailableDelays);
        IAsyncPolicy<HttpResponseMessage> onTransientHttpErrorPolicy = RetryPolicies.OnTransientHttpError(_logger, _exponentialBaseForSleepProvider);
        // WrapAsync makes the first policy outermost, so every 503 retry reruns the inner
        // transient policy, which with base 3 waits 3 s and then 9 s.
        return Policy.WrapAsync(serviceUnavailableRetryPolicy, onTransientHttpErrorPolicy);
    }
}
