/*
 * Builds client-credentials token providers against one token service address. The public
 * constructors wrap the ID and secret in an OAuth2ClientConfiguration, create a TokenClient that
 * uses basic authentication along with a fresh cache, and refuse empty credentials. Lookups that
 * take an IRequestContext copy its properties into the request properties of any provider they
 * create. Every provider refreshes through the single token client that this factory owns and
 * disposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Relativity.Logging;
using Relativity.OAuth2Client.Caches;
using Relativity.OAuth2Client.Exceptions;
using Relativity.OAuth2Client.IdentityModel.Client;
using Relativity.OAuth2Client.IdentityModel.Interfaces;
using Relativity.OAuth2Client.Interfaces;

namespace Relativity.OAuth2Client.TokenProviders.ProviderFactories
{
    public class ClientTokenProviderFactory : BaseTokenProviderFactory, IClientTokenProviderFactory
    {
        private readonly ITokenClient _tokenClient;
        private bool _disposed;
        private ILog _logger = Log.Logger.ForContext<ClientTokenProviderFactory>();

        public ClientTokenProviderFactory(Uri stsUrl, string clientId, string clientSecret)
            :
                this(
                     stsUrl,
                     new OAuth2ClientConfiguration(
                                                   clientId,
                                                   clientSecret))
        {
            // This runs after the chained constructors, so it is logged only when the credential
            // check has passed.
            _logger.LogInformation("Initializing ClientTokenProviderFactory.");
        }

        public ClientTokenProviderFactory(Uri stsUrl, IOAuth2ClientConfiguration configuration)
            :
                this(new TokenProviderCache(),
                     new TokenClient(stsUrl.ToString(), configuration, AuthenticationStyle.BasicAuthentication))
        {
        }

        internal ClientTokenProviderFactory(ITokenProviderCache tokenProviderCache, ITokenClient tokenClient)
            : base(tokenProviderCache)
        {
            // A null or empty ClientId or ClientSecret on the token client stops construction with
            // CredentialsException, before the client is stored.
            if (string.IsNullOrEmpty(tokenClient.ClientId) || string.IsNullOrEmpty(tokenClient.ClientSecret))
            {
                _logger.LogError("Client credentials contained a null or empty string");
                throw new CredentialsException("Client credentials contained a null or empty string");
            }

            this._tokenClient = tokenClient;
        }

        public ITokenProvider GetTokenProvider(string service, IEnumerable<string> scopes,
                                               IRequestContext context)
        {
            // The read-only context is copied into a new mutable Dictionary because TokenProvider
            // adds "service" and "environment" entries to its request properties; a context that
            // already holds either key makes that Add throw when a provider is created.
            var properties = context.Properties.ToDictionary(
                                                             k => k.Key,
                                                             v => v.Value);
            // This goes through the overload without an environment, so the provider is cached
            // under string.Empty.
            var provider = this.GetTokenProvider(service,
                                                 scopes,
                                                 properties);
            return provider;
        }

        public ITokenProvider GetTokenProvider(string service, IEnumerable<string> scopes,
                                               string environment, IRequestContext context)
        {
            _logger.LogInformation("Getting a Client Flow Tokenprovider with service, scope and context.");
            var properties = context.Properties.ToDictionary(
                                                             k => k.Key,
                                                             v => v.Value);
            // The context's properties take effect only when this call creates the provider; on a
            // cache hit they are dropped and the cached provider keeps its original properties.
            ITokenProvider returnProvider = this.GetTokenProvider(
                                                                  service,
                                                                  scopes,
                                                                  environment,
                                                                  properties);
            _logger.LogInformation("Created Client Flow Tokenprovider with service, scope and context.");
            return returnProvider;
        }

        /// <summary>
        /// Each provider asks the shared token client for a client-credentials token with its
        /// scopes, sending its request properties along.
        /// </summary>
        internal override TokenProvider.HandleTokenRefreshAsync TokenRefreshHandler()
        {
            // The lambda captures this factory, so all of its providers share the one
            // _tokenClient.
            return (scopes, properties, cancellationToken) =>
                this._tokenClient.RequestClientCredentialsAsync(scopes, properties, cancellationToken);
        }

        #region IDisposable Members

        /// <inheritdoc />
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc />
        protected virtual void Dispose(bool disposing)
        {
            // _disposed turns a second Dispose into a no-op, so the token client is disposed only
            // once.
            if (disposing && !this._disposed)
            {
                this._disposed = true;
                this._tokenClient.Dispose();
            }
        }

        #endregion
    }
}
