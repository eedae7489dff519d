using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Polly;
using Polly.Retry;
using CallaRo.Core.Extensions;
using CallaRo.Core.Logging;
using CallaRo.Interfaces.Exceptions;
using ILogger = Serilog.ILogger;

namespace CallaRo.Core.Utility.Policies;

// We must also be aware of infinite retries and always pass in a maximum number of retries to avoid deadlocks:
// https://stackoverflow.com/questions/62034092/when-does-polly-retry-infinitely

// On FailedToAcquireCredentialsException - the client is unable to obtain an authentication token from client's implementation of the authentication provider so policy will retry upto configured number times.

internal static class RetryPolicies
{
    /// <summary>
    /// These retry counts must agree with the attempt totals in Constants (attempts = retries + 1).
    /// </summary>
    private const int _MAX_RETRY_COUNT_ON_TRANSIENT_ERRORS = 2;
    private const int _MAX_RETRY_COUNT_ON_RELATIVITY_CREDENTIALS_RETRIEVAL = 2;
    private const int _MAX_RETRY_COUNT_ON_UNAUTHORIZED = 1;
    private const int _MAX_RETRY_COUNT_ON_SERVICE_UNAVAILABLE = 4;

    /// <summary>
    /// On transient http error retries are intended to handle temporary network failures (such as 500 codes, 408 request timeouts or request exceptions).
    /// The delay between retries grows exponentially - base^1, base^2 seconds (see the BASE_FOR_RETRIES_ON_HTTP_TRANSIENT_ERRORS constant
    /// inside core's Constants class).
    /// </summary>
    /// <returns>
    /// The created <see cref="AsyncRetryPolicy{HttpResponseMessage}"/>.
    /// </returns>
    public static AsyncRetryPolicy<HttpResponseMessage> OnTransientHttpError(ILogger logger, int exponentialBaseForSleepProvider)
    {
        // Network socket failures surface as TaskCanceledException with a SocketException inside;
        // other cancellations are not retried.
        return Policy<HttpResponseMessage>.Handle<HttpRequestException>()
            .OrResult(r => IsTransientError(r.StatusCode))
            .Or<BackendServiceException>(ex => IsTransientError(ex.StatusCode))
            .Or<TaskCanceledException>(ex => ex.ContainsInner<SocketException>())
            .WaitAndRetryAsync(
                _MAX_RETRY_COUNT_ON_TRANSIENT_ERRORS,
                x => TimeSpan.FromSeconds(Math.Pow(exponentialBaseForSleepProvider, x)),
                (result, sleepTime, retryCount, _) => OnTransientErrorRetry(result, sleepTime, retryCount, logger)
            );
    }

    /// <summary>
    /// On HTTP 503 errors, the delay between successive requests is taken from the passed list of delays,
    /// so that the service is not flooded with requests in a short interval.
    /// </summary>
    /// <returns>
    /// The created <see cref="AsyncRetryPolicy{HttpResponseMessage}"/>.
    /// </returns>
    public static AsyncRetryPolicy<HttpResponseMessage> OnServiceUnavailable(ILogger logger, TimeSpan[] delays)
    {
        // The delays array must hold at least four entries, because retry n reads delays[n - 1]
        // and the index would otherwise be out of range.
        return Policy.HandleResult<HttpResponseMessage>(r => r.StatusCode == HttpStatusCode.ServiceUnavailable)
            .Or<BackendServiceException>(ex => ex.StatusCode == HttpStatusCode.ServiceUnavailable)
            .WaitAndRetryAsync(
                _MAX_RETRY_COUNT_ON_SERVICE_UNAVAILABLE,
                retryAttempt => delays[retryAttempt - 1],
                (result, timeSpan, retryCount, _) => OnServiceUnavailableRetry(result, timeSpan, retryCount, logger)
            );
    }

    /// <summary>
    /// On unauthorized retry policy is intended to handle situation when request failed with 401 code.
    /// </summary>
    /// <returns>
    /// The created <see cref="IAsyncPolicy{HttpResponseMessage}"/>.
    /// </returns>
    public static IAsyncPolicy<HttpResponseMessage> OnUnauthorized(ILogger logger)
    {
        // One retry only, so a token that is rejected twice fails the call.
        return Policy
            .Handle<UnauthorizedException>()
            .OrResult<HttpResponseMessage>(message => message.StatusCode == HttpStatusCode.Unauthorized)
            .RetryAsync(_MAX_RETRY_COUNT_ON_UNAUTHORIZED, (result, retryCount) => OnUnauthorizedErrorRetry(result, retryCount, logger));
    }
    
    /// <summary>
    /// On failed to acquire credentials retry policy is intended to handle situation when client is unable to 
    /// acquire access token from client's implementation of the authentication provider.
    /// </summary>
    /// <returns>
    /// The created <see cref="IAsyncPolicy{String}"/>.
    /// </returns>
    public static IAsyncPolicy<string> OnFailedToAcquireCredentials(ILogger logger)
    {
        return Policy<string>
            .Handle<FailedToAcquireCredentialsException>()
            .RetryAsync(_MAX_RETRY_COUNT_ON_RELATIVITY_CREDENTIALS_RETRIEVAL, (result, retryCount) => OnFailedToAcquireCredentialsErrorRetry(result, retryCount, logger));
    }

    /// <summary>
    /// Two retries, one second apart, when the HTTP client raises TimeoutException.
    /// </summary>
    public static IAsyncPolicy<HttpResponseMessage> OnTimeout(ILogger logger)
    {
        return Policy<HttpResponseMessage>
            .Handle<TimeoutException>()
            .WaitAndRetryAsync(
                Constants.MAX_RETRY_COUNT_ON_HTTP_REQUEST_TIMEOUT,
                _ => TimeSpan.FromSeconds(1),
                (result, _, retryCount, _) => OnTimeoutRetry(result, retryCount, logger)
            );
    }

    private static void OnUnauthorizedErrorRetry(DelegateResult<HttpResponseMessage> result, int retryCount, ILogger logger)
    {
        logger.Warning(
            result.Exception,
            $"Request failed due to invalid or expired RelativityOne authentication token. Retry attempt {retryCount}/{_MAX_RETRY_COUNT_ON_UNAUTHORIZED}.");
    }
    
    private static void OnFailedToAcquireCredentialsErrorRetry(DelegateResult<string> result, int retryCount, ILogger logger)
    {
        logger.Warning(
            result.Exception,
            $"Failed to acquire Relativity access token from client's implementation of authentication provider. Retry attempt {retryCount}/{_MAX_RETRY_COUNT_ON_RELATIVITY_CREDENTIALS_RETRIEVAL}.");
    }

    private static void OnTimeoutRetry(DelegateResult<HttpResponseMessage> result, int retryCount, ILogger logger)
    {
        logger.Warning(
            result.Exception,
            $"Request failed due to request timeout on HttpClient. Retry attempt {retryCount}/{Constants.MAX_RETRY_COUNT_ON_HTTP_REQUEST_TIMEOUT}.");
    }

    private static void OnTransientErrorRetry(DelegateResult<HttpResponseMessage> result, TimeSpan timeSpan, int retryCount, ILogger logger)
    {
        if (result.Result != null)
        {
            logger
                .ForContext(LoggerProperty.RetryCount, retryCount)
                .ForContext(LoggerProperty.HttpStatusCode, result.Result.StatusCode)
                .Warning(
                    result.Exception,
                    $"Request failed with {result.Result.StatusCode}. Waiting {timeSpan} before next retry. Retry attempt {retryCount}/{_MAX_RETRY_COUNT_ON_TRANSIENT_ERRORS}.");
        }
        else
        {
            logger
                .ForContext(LoggerProperty.RetryCount, retryCount)
                .Warning(
                    result.Exception,
                    $"Request failed because network failure. Waiting {timeSpan} before next retry. Retry attempt {retryCount}/{_MAX_RETRY_COUNT_ON_TRANSIENT_ERRORS}.");
        }
    }

    private static void OnServiceUnavailableRetry(DelegateResult<HttpResponseMessage> result, TimeSpan timeSpan, int retryCount, ILogger logger)
    {
        // When the 503 came as an exception there is no response, so the code is logged as 503
        // anyway.
        HttpStatusCode statusCode = result.Result?.StatusCode ?? HttpStatusCode.ServiceUnavailable;
        logger
            .ForContext(LoggerProperty.RetryCount, retryCount)
            .ForContext(LoggerProperty.HttpStatusCode, statusCode)
            .Warning(
                result.Exception,
                $"Request failed with 503 (ServiceUnavailable). Waiting {timeSpan} before next retry. Retry attempt {retryCount}/{_MAX_RETRY_COUNT_ON_SERVICE_UNAVAILABLE}.");
    }

    /// <summary>
    /// Determines whether the status code is considered "transient":
    /// Http 5xx codes expressing a server-side error, except for HTTP 503 which is handled by a separate policy.
    /// Http 408 (RequestTimeout)
    /// </summary>
    /// <param name="code">
    /// The http status code to determine if it is "transient".
    /// </param>
    /// <returns>
    /// A value indicating if the http response is considered "transient".
    /// </returns>
    internal static bool IsTransientError(HttpStatusCode code)
    {
        // Matches 5xx codes except 503, plus 408; 503 is left to the separate service-unavailable
        // policy so the two never retry the same failure.
        return ((int)code) >= 500 && code != HttpStatusCode.ServiceUnavailable || code == HttpStatusCode.RequestTimeout;
    }
}
