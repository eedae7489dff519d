/*
 * Sits in the HTTP handler chain and puts a bearer token from the token provider on outgoing
 * requests. A request with no Authorization header gets a freshly fetched token before it is sent.
 * A request that already has a header is sent as is, and if that answer is 401 a token is fetched
 * and the request is resent once with it. Failures other than cancellation of this request become
 * a 500 response and are reported through the provider's error event.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Relativity.Logging;
using Relativity.OAuth2Client.Events;
using Relativity.OAuth2Client.Interfaces;

namespace Relativity.OAuth2Client.DelegatingHandler
{
	public class OAuthDelegatingHandler : System.Net.Http.DelegatingHandler
	{
		private ILog _logger = Log.Logger.ForContext<OAuthDelegatingHandler>();
		private ITokenProvider _tokenProvider;

		internal OAuthDelegatingHandler(HttpMessageHandler innerHandler, ITokenProvider tokenProvider)
		{
			this._logger.LogInformation("Initializing a new instance of the OAuthDelegatingHandler for tokenProvider.");
			this.InnerHandler = innerHandler;
			this._tokenProvider = tokenProvider;
		}

		protected override async Task<HttpResponseMessage> SendAsync(
			HttpRequestMessage request,
			CancellationToken cancellationToken)
		{
			// Stays empty unless a token was fetched here, so the 401 check below retries only
			// requests that were sent with their own header.
			var accessToken = "";

			HttpResponseMessage response = null;

			try
			{
				if (request.Headers.Authorization == null)
				{
					this._logger.LogInformation("Request Authorization Header is null.");
					accessToken = await this._tokenProvider
						.GetAccessTokenAsync()
						.ConfigureAwait(continueOnCapturedContext: false);

					response = await this.AddTokenAndSendRequest(request, cancellationToken, accessToken).ConfigureAwait(
						false);
				}
				else
				{
					response = await base
						.SendAsync(request, cancellationToken)
						.ConfigureAwait(continueOnCapturedContext: false);

					this._logger.LogInformation("Added token Request Authorization Header.");
				}

				if (response != null &&
				    response.StatusCode == HttpStatusCode.Unauthorized &&
				    string.IsNullOrEmpty(accessToken))
				{
					this._logger.LogError("Failed sending Http Request to Server. Token not retrieved. Status code 401.");

					// The first response is disposed before the resend replaces it, and the
					// request's existing header is overwritten with the new token.
					response.Dispose();
					accessToken = await this._tokenProvider.GetAccessTokenAsync().ConfigureAwait(continueOnCapturedContext: false);

					response = await this.AddTokenAndSendRequest(request, cancellationToken, accessToken).ConfigureAwait(
						false);
				}
			}
			// A cancellation of this request (the caller's token or the client's timeout) reaches the
			// caller as is; a timeout of the token request still gives the 500 below.
			catch (Exception e) when (!(e is OperationCanceledException && cancellationToken.IsCancellationRequested))
			{
				this._logger.LogError(e, "Failed sending Http Request to Server.");
				response?.Dispose();

				// Callers get a 500 response instead of an exception; any earlier response was
				// disposed just above.
				response = new HttpResponseMessage();
				// RaiseError is reached through the concrete OAuth2ClientEvents type, so the
				// provider's Events must be of that type.
				var events = (OAuth2ClientEvents) this._tokenProvider.Events;
				response.StatusCode = HttpStatusCode.InternalServerError;
				response.ReasonPhrase = "An unexpected error occurred while retrieving a token.";
				events.RaiseError(this, response.ReasonPhrase, e);
			}

			return response;
		}

		internal Task<HttpResponseMessage> AddTokenAndSendRequest(
			HttpRequestMessage request,
			CancellationToken cancellationToken,
			string accessToken)
		{
			// Replaces any Authorization header already on the request with the bearer token.
			request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
			this._logger.LogInformation("Token Validated and bound to Request Authorization Header.");
			return base.SendAsync(request, cancellationToken);
		}
	}
}
