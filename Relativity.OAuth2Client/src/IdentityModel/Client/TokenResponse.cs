using System;
using System.Net;
using Relativity.OAuth2Client.IdentityModel.Interfaces;

namespace Relativity.OAuth2Client.IdentityModel.Client
{
	/// <summary>
	/// Token service answer, taken from the IdentityModel package's response.
	/// </summary>
	public class TokenResponse : ITokenResponse
	{
		/// <summary>
		/// Each field is copied once, and the wrapper keeps no reference to the library response.
		/// </summary>
		internal TokenResponse(global::IdentityModel.Client.TokenResponse response)
		{
			IsError = response.IsError;
			AccessToken = response.AccessToken;
			ExpiresIn = response.ExpiresIn;
			HttpStatusCode = response.HttpStatusCode;
			Error = response.Error;
			Exception = response.Exception;
		}

		public bool IsError { get; }

		public string AccessToken { get; }

		/// <summary>
		/// Lifetime in seconds.
		/// </summary>
		public int ExpiresIn { get; }

		public HttpStatusCode HttpStatusCode { get; }

		public string Error { get; }

		public Exception Exception { get; }
	}
}
