/*
 * Imposes a per-attempt time limit on requests and retries attempts that run out of time under the
 * timeout retry policy. Each attempt gets its own linked token that cancels after the configured
 * timeout. A cancellation the caller did not request is turned into TimeoutException. If the
 * policy finally gives up with that exception, it is logged as an error and rethrown.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Polly;
using Serilog;
using CallaRo.Core.Utility;
using CallaRo.Core.Interfaces.Utility.Policies;

namespace CallaRo.Core.Backend.Connectors.DelegatingHandlers
{
	internal class RetryOnTimeoutHandler : DelegatingHandler
	{
		private const string _TIMEOUT_MSG =
			@"Manual request timeout after {0}. Request was set to timeout after {1}.";

		private readonly ILogger _logger;

		private readonly TimeSpan _requestTimeout;

		private readonly ITimeoutRetryPolicyProvider _retryPolicyProvider;

		public RetryOnTimeoutHandler(ILogger logger, ITimeoutRetryPolicyProvider retryPolicyProvider, TimeSpan requestTimeout)
		{
			this._logger = logger;
			this._retryPolicyProvider = retryPolicyProvider;
			this._requestTimeout = requestTimeout;
		}

		/// <inheritdoc />
		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			try
			{
				return await this._retryPolicyProvider.Create()
					.ExecuteAsync(() => SendWithTimeoutAsync(request, cancellationToken)).ConfigureAwait(false);
			}
			catch (TimeoutException ex)
			{
				this._logger.Error(ex, "Retry policy exhausted, request failed due to client timeout.");
				throw;
			}
		}

		private async Task<HttpResponseMessage> SendWithTimeoutAsync(HttpRequestMessage request,
			CancellationToken cancellationToken)
		{
			// A fresh linked source per attempt restarts the timeout on each retry, and the source
			// is disposed when the attempt ends.
			using var cts = WrapTokenWithTimeout(cancellationToken);
			var start = DateTime.UtcNow;
			try
			{
				return await base.SendAsync(request, cts.Token).ConfigureAwait(false);
			}
			catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested) // timeout occured
			{
				// Reached only when the caller's own token is not cancelled, so the cancellation
				// came from the timer. Caller cancellation propagates as
				// OperationCanceledException instead.
				var duration = DateTime.UtcNow - start;
				throw new TimeoutException(string.Format(_TIMEOUT_MSG, $"{duration:T}", $"{_requestTimeout:T}"));
			}
		}
		
		private CancellationTokenSource WrapTokenWithTimeout(CancellationToken cancellationToken)
		{
			var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
			cts.CancelAfter(_requestTimeout);
			return cts;
		}
	}
}
