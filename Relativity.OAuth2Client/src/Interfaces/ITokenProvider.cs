using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.OAuth2Client.Interfaces
{
	/// <summary>
	/// Gets, caches and renews the access token of one service and environment.
	/// </summary>
	public interface ITokenProvider
	{
		IEnumerable<string> Scopes { get; }

		/// <summary>
		/// The delegating handler casts this to OAuth2ClientEvents.
		/// </summary>
		IOAuth2ClientEvents Events { get; }

		string CondensedScopes { get; }

		string Environment { get; }

		string Service { get; }

		DateTime? Expiration { get; }

		/// <summary>
		/// Returns the bare token; the delegating handler adds the Bearer scheme itself.
		/// </summary>
		Task<string> GetAccessTokenAsync();

		Task<string> GetAccessTokenAsync(CancellationToken cancellationToken);

		System.Net.Http.DelegatingHandler GetDelegatingHandler();

		System.Net.Http.DelegatingHandler GetDelegatingHandler(HttpMessageHandler innerHttpMessageHandler);
	}
}
