using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.OAuth2Client.IdentityModel.Interfaces
{
	/// <summary>
	/// Client of the token endpoint of the identity server.
	/// </summary>
	public interface ITokenClient : IDisposable
	{
		string ClientId { get; }

		string ClientSecret { get; }

		/// <summary>
		/// Asks for a client-credentials token for the given space-separated scopes; the extra
		/// values go along as form fields.
		/// </summary>
		Task<ITokenResponse> RequestClientCredentialsAsync(string scope, IDictionary<string, string> extra, CancellationToken cancellationToken);
	}
}
