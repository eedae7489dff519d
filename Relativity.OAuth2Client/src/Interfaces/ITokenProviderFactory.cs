using System.Collections.Generic;

namespace Relativity.OAuth2Client.Interfaces
{
	/// <summary>
	/// Hands out one token provider per service and environment.
	/// </summary>
	public interface ITokenProviderFactory
	{
		IOAuth2ClientEvents Events { get; }

		ITokenProvider GetTokenProvider(string service, IEnumerable<string> scopes);

		ITokenProvider GetTokenProvider(string service, IEnumerable<string> scopes, string environment);
	}
}
