/*
 * Base for factories that build token providers and cache them by service and environment. Every
 * public lookup funnels into the four-argument GetTokenProvider, which returns the cached provider
 * when one exists. Otherwise it builds a provider with the subclass's refresh handler, stores it,
 * and raises TokenProviderCreated on the factory's events. Each new provider receives a copy of
 * those events, so it reports its token activity to whoever had subscribed to the factory by then.
 */
using System.Collections.Generic;
using Relativity.Logging;
using Relativity.OAuth2Client.Caches;
using Relativity.OAuth2Client.Events;
using Relativity.OAuth2Client.Interfaces;
using Relativity.OAuth2Client.Interfaces.Events;

namespace Relativity.OAuth2Client.TokenProviders.ProviderFactories
{
    public abstract class BaseTokenProviderFactory : ITokenProviderFactory
    {
        /// <summary>
        /// Owned by the factory: TokenProviderCreated fires here, while new providers get copies in
        /// CreateTokenProvider.
        /// </summary>
        private OAuth2ClientEvents _events;
        private ILog _logger = Log.Logger.ForContext<BaseTokenProviderFactory>();

        internal BaseTokenProviderFactory(ITokenProviderCache tokenProviderCache)
        {
            this.TokenProviderCache = tokenProviderCache;
            this._events = new OAuth2ClientEvents();
            _logger.LogInformation("Initialized a new instance of the BaseTokenProviderFactory.");
        }

        internal ITokenProviderCache TokenProviderCache { get; set; }
        public IOAuth2ClientEvents Events => this._events;

        /// <summary>
        /// Leaving out the environment means string.Empty, passed on through the protected
        /// overloads.
        /// </summary>
        public ITokenProvider GetTokenProvider(string service, IEnumerable<string> scopes)
        {
            return this.GetTokenProvider(service, scopes, new Dictionary<string, string>());
        }

        public ITokenProvider GetTokenProvider(string service, IEnumerable<string> scopes, string environment)
        {
            return this.GetTokenProvider(service, scopes, environment, new Dictionary<string, string>());
        }

        protected ITokenProvider GetTokenProvider(string service, IEnumerable<string> scopes, IDictionary<string, string> requestProperties)
        {
            return this.GetTokenProvider(service, scopes, string.Empty, requestProperties);
        }

        protected ITokenProvider GetTokenProvider(string service, IEnumerable<string> scopes, string environment,
                                                  IDictionary<string, string> requestProperties)
        {
            bool exists;
            ITokenProvider returnProvider;
            // The cache key holds only service and environment, so a hit returns the existing
            // provider even when the scopes or requestProperties differ from the ones it was built
            // with.
            exists = this.TokenProviderCache.GetTokenProvider(
                                                              service,
                                                              environment,
                                                              out returnProvider);
            if (!exists)
            {
                //No Token, time to create a new Provider
                returnProvider = this.CreateTokenProvider(service, environment, scopes, requestProperties);
                // The provider is stored before the event is raised, so a subscriber that looks up
                // the same service and environment gets this provider rather than creating
                // another.
                this.TokenProviderCache.AddTokenProvider(returnProvider);
                _events.RaiseTokenProviderCreated(
                                                  this,
                                                  returnProvider);
            }

            return returnProvider;
        }


        protected ITokenProvider CreateTokenProvider(string service, string environment, IEnumerable<string> scopes,
                                                     IDictionary<string, string> requestProperties)
        {
            _logger.LogInformation("Creating new token provider.");
            // This is a copy rather than the factory's own instance, so handlers attached directly
            // to one provider's Events stay with that provider.
            var events = new OAuth2ClientEvents(this._events);
            var tokenProviderOptions =
                new TokenProviderOptions(
                                         scopes,
                                         environment,
                                         service,
                                         requestProperties,
                                         TokenRefreshHandler(),
                                         events);

            TokenProvider instance = new TokenProvider(tokenProviderOptions);
            _logger.LogInformation("Created new token provider.");
            return instance;
        }

        /// <summary>
        /// Supplies the function each new provider calls to fetch a token; it is called once for
        /// each created provider.
        /// </summary>
        internal abstract TokenProvider.HandleTokenRefreshAsync TokenRefreshHandler();
    }
}
