/*
 * A delegating handler that puts a client-side timeout on each request and retries timed-out sends
 * through an injected Polly policy. SendAsync stamps the configured timeout on the request once.
 * Each attempt reads it back, links a token source to the caller's token with CancelAfter, and
 * sends. A cancellation the caller did not ask for becomes TransferTimeoutException, which the
 * policy can retry; if one escapes the policy it is logged as exhausted.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Azure.Cloud.Extensions;
using Relativity.TransferApi.Azure.Logging;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces.Exceptions;
using Serilog;
using Polly;
using IP = Polly.IAsyncPolicy;

namespace Relativity.TransferApi.Azure.Cloud.HttpHandlers
{
	internal class RetryOnTimeoutHandler : DelegatingHandler
	{
		private readonly ILogger _logger;
		private readonly IP _retryPolicy;
		private readonly ITimeProvider _timeProvider;
		private readonly TimeSpan _requestTimeout;
		private const string _TIMEOUT_MSG = "Manual request timeout after {0}. Request was set to timeout after {1}.";

		/// <summary>
		/// The public constructor uses the shared time provider; the private one takes any provider
		/// for elapsed-time measurement.
		/// </summary>
		public RetryOnTimeoutHandler(ILogger logger, IP retryPolicy, TimeSpan requestTimeout) 
			: this(logger, retryPolicy, TapiTimeProvider.Instance, requestTimeout)
		{
		}

		private RetryOnTimeoutHandler(ILogger logger, IP retryPolicy, ITimeProvider timeProvider, TimeSpan requestTimeout)
		{
			_logger = logger;
			_timeProvider = timeProvider;
			_retryPolicy = retryPolicy;
			_requestTimeout = requestTimeout;
		}

		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			// Set once before the policy runs, so every attempt reads the same timeout.
			SetRequestTimeout(request);
			try
			{
				// The same request object is sent again on each attempt.
				return await _retryPolicy.ExecuteAsync(() => SendWithTimeoutAsync(request, cancellationToken)).ConfigureAwait(false);
			}
			catch (TransferTimeoutException ex)
			{
				_logger.Error(ex, "Retry policy exhausted, request failed due to client timeout.");
				throw;
			}
		}

		private async Task<HttpResponseMessage> SendWithTimeoutAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			// With no timeout stored, no CancelAfter is applied and the attempt is bounded only by
			// the caller's token.
			var requestTimeout = request.GetTimeout();
			using (var cts = WrapTokenWithTimeout(requestTimeout, cancellationToken))
			{
				var start = _timeProvider.UtcNow;
				try
				{
					// The linked token cancels on either the timeout or the caller's own
					// cancellation.
					return await base.SendAsync(request, cts.Token).ConfigureAwait(false);
				}
				catch (OperationCanceledException ex) when (!cancellationToken.IsCancellationRequested)
				{
					// E.g. a 30-second timeout firing yields an elapsed time of about 30 seconds,
					// logged with the configured value.
					var elapsed = _timeProvider.UtcNow - start;
					_logger.WithRequestId(request)
						.ForContext(AzureLoggerProperty.RequestTimeout, requestTimeout ?? TimeSpan.Zero)
						.ForContext(AzureLoggerProperty.Elapsed, elapsed)
						.Warning(ex, "Request timeout (on client side).");

					throw new TransferTimeoutException(
						string.Format(_TIMEOUT_MSG, string.Format("{0:T}", elapsed), string.Format("{0:T}", requestTimeout)),
						ex, request);
				}
			}
		}

		private void SetRequestTimeout(HttpRequestMessage request) => request.SetTimeout(_requestTimeout);

		private static CancellationTokenSource WrapTokenWithTimeout(TimeSpan? timeout, CancellationToken cancellationToken)
		{
			// A fresh linked source per attempt restarts the timeout clock; the using block
			// disposes it when the attempt ends.
			var source = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
			if (timeout.HasValue)
			{
				source.CancelAfter(timeout.Value);
			}

			return source;
		}
	}
}
