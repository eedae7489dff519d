using System;
using System.Net;

namespace Relativity.OAuth2Client.IdentityModel.Interfaces
{
	/// <summary>
	/// Answer of the token service: a token with its lifetime in seconds, or an error.
	/// </summary>
	public interface ITokenResponse
	{
		bool IsError { get; }

		string AccessToken { get; }

		int ExpiresIn { get; }

		HttpStatusCode HttpStatusCode { get; }

		string Error { get; }

		Exception Exception { get; }
	}
}
