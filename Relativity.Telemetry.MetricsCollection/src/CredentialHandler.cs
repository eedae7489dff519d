/*
 * Message handler that makes sure outgoing requests carry an Authorization header built from the
 * credentials delegate. After a 401 on a request that already had a header, it retries once with a
 * freshly fetched one. Any exception becomes a 500 response instead of being thrown.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Relativity.Logging;
using Relativity.Services.ServiceProxy;

namespace Relativity.Telemetry.MetricsCollection
{
	internal class CredentialHandler : DelegatingHandler
	{
		private readonly Func<Credentials> _getCredentials;

		private ILog _logger = Log.Logger.ForContext<CredentialHandler>();

		internal CredentialHandler(Func<Credentials> getCredentials)
		{
			this.InnerHandler = new HttpClientHandler();
			this._getCredentials = getCredentials;
		}

		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			var authenticationHeader = "";
			HttpResponseMessage response = null;
			try
			{
				// A header already on the request is kept and only a missing one is filled in.
				// Filling it sets authenticationHeader, which skips the 401 retry below.
				if (request.Headers.Authorization == null)
				{
					authenticationHeader = this._getCredentials().GetAuthenticationHeaderValue();
					response = await this.AddTokenAndSendRequest(request, cancellationToken, authenticationHeader);
				}
				else
				{
					response = await base.SendAsync(request, cancellationToken);
				}

				// if it looks like we are getting a 401, and we have been using a cached header (We didn't even try to send a new one), try a fresh one as well.
				if (response != null
					&& response.StatusCode == System.Net.HttpStatusCode.Unauthorized
					&& string.IsNullOrEmpty(authenticationHeader))
				{
					// The first response is disposed before it is replaced, because only the
					// retry's response is returned.
					response.Dispose();
					authenticationHeader = this._getCredentials().GetAuthenticationHeaderValue();
					response = await this.AddTokenAndSendRequest(request, cancellationToken, authenticationHeader);
				}
			}
			catch (Exception ex)
			{
				var message = "An unhandled exception occured.";
				response?.Dispose();
				// Callers get a synthetic 500 with this reason phrase rather than an exception,
				// and the exception itself is only logged at debug level.
				response = new HttpResponseMessage();
				response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
				response.ReasonPhrase = message;
				this._logger.LogDebug(ex, message);
			}
			return response;
		}

		internal Task<HttpResponseMessage> AddTokenAndSendRequest(HttpRequestMessage request, CancellationToken cancellationToken, string authenticationHeader)
		{
			// Splits on the first space only, so "Bearer abc def" gives scheme "Bearer" and
			// parameter "abc def". The value must have the form "scheme parameter".
			string[] authTokenParts = authenticationHeader.Split(new[]
			{
				' '
			}, 2);

			request.Headers.Authorization = new AuthenticationHeaderValue(authTokenParts[0], authTokenParts[1]);
			return base.SendAsync(request, cancellationToken);
		}
	}
}
