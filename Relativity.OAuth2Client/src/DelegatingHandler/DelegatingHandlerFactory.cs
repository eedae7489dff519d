/*
 * Hands out OAuthDelegatingHandler instances that all share one token provider, fixed when the
 * factory is built. The provider is either passed in directly or looked up once from an
 * ITokenProviderFactory by service, scopes and environment. Each GetDelegatingHandler call wraps
 * the caller's inner handler around that same provider, so every handler from one factory uses the
 * same cached token.
 */
using System.Collections.Generic;
using System.Net.Http;
using Relativity.Logging;
using Relativity.OAuth2Client.Interfaces;

namespace Relativity.OAuth2Client.DelegatingHandler
{
    public class DelegatingHandlerFactory : IDelegatingHandlerFactory
    {
        private ITokenProvider _tokenProvider;
        private ILog _logger = Log.Logger.ForContext<DelegatingHandlerFactory>();

        public DelegatingHandlerFactory(ITokenProvider provider)
        {
            _logger.LogInformation("Initializing new Instance of DelegatingHandlerFactory by passing tokenprovider as parameter.");
            _tokenProvider = provider;
        }

        /// <summary>
        /// Without an environment the lookup uses string.Empty, so it matches providers cached
        /// under an empty environment.
        /// </summary>
        public DelegatingHandlerFactory(ITokenProviderFactory providerFactory, string service,
                                        IEnumerable<string> scopes)
            : this(providerFactory, service, string.Empty,
                   scopes)
        {
        }

        public DelegatingHandlerFactory(ITokenProviderFactory providerFactory, string service,
                                        string environment,
                                        IEnumerable<string> scopes)
        {
            _logger.LogInformation("Initializing new Instance of DelegatingHandlerFactory by passing service, environment and scopes as parameter. Calls the tokenproviderfactory to get tokenprovider.");
            // The provider is resolved once here, not per handler, so the scopes and environment
            // of a built factory cannot change afterwards.
            var tempTokenProvider = providerFactory.GetTokenProvider(
                                                                     service,
                                                                     scopes,
                                                                     environment);
            _tokenProvider = tempTokenProvider;
        }

        public System.Net.Http.DelegatingHandler GetDelegatingHandler(HttpMessageHandler innerHandler)
        {
            _logger.LogInformation("Returning the OAuthDelegatingHandler based on the current factory configuration.");
            // A new handler is created on every call, but each is bound to the same
            // _tokenProvider.
            return new OAuthDelegatingHandler(innerHandler, _tokenProvider);
        }

        internal ITokenProvider GetTokenProvider()
        {
            return _tokenProvider;
        }
    }
}
