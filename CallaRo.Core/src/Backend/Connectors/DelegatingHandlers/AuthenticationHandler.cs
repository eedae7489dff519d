/*
 * Attaches a bearer access token to each outgoing request. SendAsync first gets the token from the
 * authentication provider under the credentials-failure policy. It then forwards the request down
 * the handler chain under the unauthorized policy, setting the Authorization header again on every
 * attempt. Any failure inside the provider is logged and surfaced as
 * FailedToAcquireCredentialsException.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Polly;
using Serilog;
using CallaRo.Core.Properties;
using CallaRo.Interfaces.Authentication;
using CallaRo.Interfaces.Exceptions;
using CallaRo.Core.Interfaces.Utility.Policies;

namespace CallaRo.Core.Backend.Connectors.DelegatingHandlers
{
	internal class AuthenticationHandler : DelegatingHandler
	{
		/// <summary>
		/// Scheme name written before the token in the Authorization header, so the header value is
		/// Bearer followed by the token.
		/// </summary>
		private const string _OAUTH_SCHEMA = "Bearer";

		private readonly ILogger _logger;

		private readonly IAuthenticationRetryPolicyProvider _policyProvider;

		private readonly IRelativityAuthenticationProvider _relativityAuthenticationProvider;

		public AuthenticationHandler(
			IRelativityAuthenticationProvider relativityAuthenticationProvider,
			IAuthenticationRetryPolicyProvider policyProvider,
			ILogger logger)
		{
			this._relativityAuthenticationProvider = relativityAuthenticationProvider;
			this._policyProvider = policyProvider;
			this._logger = logger;
		}

		/// <inheritdoc />
		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
			CancellationToken cancellationToken)
		{
			// The token is fetched once per call, and every attempt made by the unauthorized
			// policy below reuses this same value.
			var accessToken = await AcquireAccessTokenAsync(cancellationToken).ConfigureAwait(false);
			return await SendAsync(request, accessToken, cancellationToken).ConfigureAwait(false);
		}

		private Task<string> AcquireAccessTokenAsync(CancellationToken cancellationToken)
		{
			return
				_policyProvider.CreateOnFailedToAcquireCredentials()
					.ExecuteAsync(() => AuthenticateAsync(cancellationToken));
		}

		private Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, string accessToken, CancellationToken cancellationToken)
		{
			var unauthorizedPolicy = this._policyProvider.CreateOnUnauthorized();
			return unauthorizedPolicy.ExecuteAsync(() => InnerSendAsync(request, accessToken, cancellationToken));
		}

		private async Task<HttpResponseMessage> InnerSendAsync(HttpRequestMessage request, string accessToken, CancellationToken cancellationToken)
		{
			// Set on each attempt, replacing any Authorization header already on the same request
			// object.
			request.Headers.Authorization = new AuthenticationHeaderValue(_OAUTH_SCHEMA, accessToken);
			return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
		}

		private async Task<string> AuthenticateAsync(CancellationToken cancellationToken)
		{
			try
			{
				var credentials =
					await this._relativityAuthenticationProvider.GetCredentialsAsync(cancellationToken).ConfigureAwait(false);
				return credentials.AccessToken;
			}
			catch (Exception ex)
			{
				// Every exception from the provider ends up here, cancellation included. It is
				// rethrown as FailedToAcquireCredentialsException with the original as the inner
				// exception, and that wrapped exception is what the credentials policy sees.
				this._logger.Error(ex,
					"Failed to acquire Relativity access token from authentication provider. This is client's implementation, not TransferSDK. Check inner exception for details.");
				throw new FailedToAcquireCredentialsException(Resources.FailedToGetRelativityCredentialsTokenException, ex);
			}
		}
	}
}
