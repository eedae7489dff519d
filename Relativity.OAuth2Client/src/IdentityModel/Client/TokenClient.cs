using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using global::IdentityModel.Client;
using Relativity.OAuth2Client.IdentityModel.Interfaces;
using Relativity.OAuth2Client.Interfaces;

namespace Relativity.OAuth2Client.IdentityModel.Client
{
	/// <summary>
	/// Client-credentials requests to one token endpoint, sent by the IdentityModel package. The id
	/// and secret are read from the configuration on every request.
	/// </summary>
	public class TokenClient : ITokenClient
	{
		private readonly string _address;
		private readonly IOAuth2ClientConfiguration _configuration;
		private readonly AuthenticationStyle _style;
		private readonly HttpClient _httpClient;

		/// <summary>
		/// The HttpClient belongs to this instance and is disposed in Dispose. Its timeout is read
		/// from the configuration once, here, while the id and secret are read on every request.
		/// </summary>
		public TokenClient(string address, IOAuth2ClientConfiguration configuration, AuthenticationStyle style)
		{
			_address = address;
			_configuration = configuration;
			_style = style;
			_httpClient = new HttpClient { Timeout = configuration.TimeOut };
		}

		public string ClientId => _configuration.ClientId;

		public string ClientSecret => _configuration.ClientSecret;

		public async Task<ITokenResponse> RequestClientCredentialsAsync(string scope, IDictionary<string, string> extra, CancellationToken cancellationToken)
		{
			// A blank or whitespace scope is sent as no scope, and "  read  " goes out as "read".
			// A null extra adds no fields.
			using (var request = new ClientCredentialsTokenRequest
			{
				Address = _address,
				ClientId = ClientId,
				ClientSecret = ClientSecret,
				ClientCredentialStyle = _style == AuthenticationStyle.BasicAuthentication
					? ClientCredentialStyle.AuthorizationHeader
					: ClientCredentialStyle.PostBody,
				Scope = string.IsNullOrWhiteSpace(scope) ? null : scope.Trim(),
				Parameters = new Parameters(extra ?? Enumerable.Empty<KeyValuePair<string, string>>())
			})
			{
				var response = await _httpClient.RequestClientCredentialsTokenAsync(request, cancellationToken).ConfigureAwait(false);
				// Errors the library reports come back flagged by IsError on this wrapper.
				return new TokenResponse(response);
			}
		}

		public void Dispose()
		{
			_httpClient.Dispose();
		}
	}
}
