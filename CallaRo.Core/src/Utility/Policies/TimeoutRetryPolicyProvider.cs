/*
 * Hands out the timeout retry policy from RetryPolicies, bound to the injected logger; each Create
 * call builds a new policy instance.
 */
using System.Net.Http;
using Polly;
using CallaRo.Core.Interfaces.Utility;
using CallaRo.Core.Interfaces.Utility.Policies;
using ILogger = Serilog.ILogger;

namespace CallaRo.Core.Utility.Policies;

internal class TimeoutRetryPolicyProvider : ITimeoutRetryPolicyProvider
{
    private readonly ILogger _logger;
    
    public TimeoutRetryPolicyProvider(ILogger logger)
    {
        _logger = logger;
    }
    
    public IAsyncPolicy<HttpResponseMessage> Create()
    {
        return RetryPolicies.OnTimeout(_logger);
    }
}
