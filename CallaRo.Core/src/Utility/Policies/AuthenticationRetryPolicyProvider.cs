using System.Net.Http;
using Polly;
using CallaRo.Core.Interfaces.Utility.Policies;
using CallaRo.Interfaces.Exceptions;
using ILogger = Serilog.ILogger;

namespace CallaRo.Core.Utility.Policies;

/// <summary>
/// This authentication retry policy is created to retrieve a new authorization token in the events where 401 (Unauthorized) is returned.
/// Tokens have short life cycles and this policy is intended to retrieve a new token in cases where the token is expired or otherwise invalid.
/// </summary>
internal class AuthenticationRetryPolicyProvider : IAuthenticationRetryPolicyProvider
{
    /// <summary>
    /// Provides the retry policies used around authenticated calls, sharing one logger.
    /// </summary>
    private readonly ILogger _logger;
    
    public AuthenticationRetryPolicyProvider(ILogger logger)
    {
        _logger = logger;
    }
    
    /// <summary>
    /// On unauthorized retry policy is intended to handle situation when request failed with 401 code.
    /// </summary>
    /// <returns>
    /// The created <see cref="IAsyncPolicy{HttpResponseMessage}"/>.
    /// </returns>
    public IAsyncPolicy<HttpResponseMessage> CreateOnUnauthorized()
    {
        // A single retry after a 401, giving the caller a chance to fetch a new token before the
        // request runs again.
        return RetryPolicies.OnUnauthorized(_logger);
    }

    /// <summary>
    /// On failed to acquire credentials retry policy is intended to handle situation when client is unable to 
    /// acquire access token from client's implementation of the authentication provider.
    /// </summary>
    /// <returns>
    /// The created <see cref="IAsyncPolicy{String}"/>.
    /// </returns>
    public IAsyncPolicy<string> CreateOnFailedToAcquireCredentials()
    {
        // Two retries, three attempts in total, when the client's authentication provider fails to
        // supply a token.
        return RetryPolicies.OnFailedToAcquireCredentials(_logger);
    }
}
