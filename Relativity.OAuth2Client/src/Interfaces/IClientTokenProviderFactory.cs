using System;
using System.Collections.Generic;

namespace Relativity.OAuth2Client.Interfaces
{
	/// <summary>
	/// Token provider factory for the client-credentials flow.
	/// </summary>
	public interface IClientTokenProviderFactory : ITokenProviderFactory, IDisposable
	{
		ITokenProvider GetTokenProvider(string service, IEnumerable<string> scopes, IRequestContext context);

		ITokenProvider GetTokenProvider(string service, IEnumerable<string> scopes, string environment, IRequestContext context);
	}
}
