using System.Collections.Concurrent;
using Relativity.Logging;
using Relativity.OAuth2Client.Interfaces;

namespace Relativity.OAuth2Client.Caches
{
	/// <summary>
	/// The cache will store instance of the token provider based on the service and environment.
	/// </summary>
	internal interface ITokenProviderCache
	{
		/// <summary>
		/// Looks up the token provider for the service with string.Empty as the environment.
		/// </summary>
		/// <param name="service">the name of the service or audience.</param>
		/// <param name="tokenProvider">the tokenProvider, null if not found.</param>
		/// <returns>true when found else false.</returns>
		bool GetTokenProvider(string service, out ITokenProvider tokenProvider);

		/// <summary>
		/// Using the service and the environment values, we will return a Token Provider if found in the cache.
		/// </summary>
		/// <param name="service">the name of the service or audience.</param>
		/// <param name="environment">the cluster name used to log into Relativity.</param>
		/// <param name="tokenProvider">the return token provider instance for the request configurations.</param>
		/// <returns>true when found else false.</returns>
		bool GetTokenProvider(string service, string environment, out ITokenProvider tokenProvider);
		
		/// <summary>
		/// Adding of the ITokenProvider to the cache with the key service:environment.
		/// </summary>
		/// <param name="tokenProvider">the instance of the tokenProvider with service and environment</param>
		/// <returns>False when the instance for the service already exist.</returns>
		bool AddTokenProvider(ITokenProvider tokenProvider);
	}
}
