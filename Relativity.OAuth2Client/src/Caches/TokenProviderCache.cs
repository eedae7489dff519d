/*
 * Keeps one token provider per service and environment pair in a thread-safe dictionary keyed by a
 * combined string. Lookups either name both parts or use an empty environment, and adding never
 * replaces an entry that is already there.
 */
using System;
using System.Collections.Concurrent;
using Relativity.Logging;
using Relativity.OAuth2Client.Interfaces;

namespace Relativity.OAuth2Client.Caches
{
	internal class TokenProviderCache : ITokenProviderCache
	{
		private readonly ConcurrentDictionary<string, ITokenProvider> _tokenProviderDictionary = new ConcurrentDictionary<string, ITokenProvider>();
		private ILog _logger = Log.Logger.ForContext<TokenProviderCache>();
		
		/// <summary>
		/// Matches only providers added with an empty environment, e.g. service "files" looks up
		/// the key "files:".
		/// </summary>
		public bool GetTokenProvider(string service, out ITokenProvider tokenProvider)
		{
			var exist = this._tokenProviderDictionary.TryGetValue(this.GetDictionaryKey(service, String.Empty), out tokenProvider);
			this._logger.LogInformation("Status of TokenProvider from the cache {success} based only on the name of the service.",exist);
			return exist;
			
		}
		
		public bool GetTokenProvider(string service, string environment, out ITokenProvider tokenProvider)
		{
			var exist = this._tokenProviderDictionary.TryGetValue(this.GetDictionaryKey(service, environment), out tokenProvider);
			this._logger.LogInformation("Status of TokenProvider from the cache {success} based on a combination of the name of the service and of the environment.",exist);
			return exist;
		
		}

		/// <summary>
		/// TryAdd leaves an existing entry in place and returns false, so the first provider added
		/// for a key wins.
		/// </summary>
		public bool AddTokenProvider(ITokenProvider tokenProvider)
		{
			var success = this._tokenProviderDictionary.TryAdd(this.GetDictionaryKey(tokenProvider.Service, tokenProvider.Environment), tokenProvider);
			this._logger.LogInformation("Adding of TokenProvider to dictionary- True when key added, False if key already exist. Current status {tokenProviderAdded}",success);

			return success;
		}

		/// <summary>
		/// Joins the parts with a colon, e.g. "files" and "prod" give "files:prod".
		/// </summary>
		private string GetDictionaryKey(string service, string environment)
		{
			var key = $"{service}:{environment}";
			return key;
		}
	}
}
