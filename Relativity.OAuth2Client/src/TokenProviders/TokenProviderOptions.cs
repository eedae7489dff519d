/*
 * Read-only holder for what a TokenProvider needs: scopes, service, environment, request
 * properties, refresh handler and events. Factories use the six-argument constructor to pass their
 * own dictionary and copied events. The four-argument one fills in an empty dictionary and a new
 * events object with no subscribers. The request properties dictionary is held by reference, and
 * TokenProvider's constructor adds entries to it, so those entries show up in whatever dictionary
 * was passed here.
 */
using System.Collections.Generic;
using Relativity.Logging;
using Relativity.OAuth2Client.Events;

namespace Relativity.OAuth2Client.TokenProviders
{
    internal class TokenProviderOptions
    {
        private readonly IEnumerable<string> _scopes;
        private readonly string _environment;
        private readonly string _service;
        /// <summary>
        /// This is the same object the caller passed; the get-only property fixes only the
        /// reference, not the contents.
        /// </summary>
        private readonly IDictionary<string, string> _requestProperties;
        private readonly TokenProvider.HandleTokenRefreshAsync _tokenRefreshHandler;
        private readonly OAuth2ClientEvents _events;
        private ILog _logger = Log.Logger.ForContext<TokenProviderOptions>();

        internal TokenProviderOptions(
            IEnumerable<string> scopes,
            string environment,
            string service,
            TokenProvider.HandleTokenRefreshAsync tokenRefreshAsyncHandler)
            :
                this(scopes,
                     environment,
                     service,
                     new Dictionary<string, string>(),
                     tokenRefreshAsyncHandler,
                     new OAuth2ClientEvents())
        {
        }

        public TokenProviderOptions(
            IEnumerable<string> scopes,
            string environment,
            string service,
            IDictionary<string, string> requestProperties,
            TokenProvider.HandleTokenRefreshAsync tokenRefreshHandler,
            OAuth2ClientEvents events)
        {
            _scopes = scopes;
            _environment = environment;
            _service = service;
            _requestProperties = requestProperties;
            _tokenRefreshHandler = tokenRefreshHandler;
            _events = events;
            _logger.LogInformation("Initialized TokenProviderOptions.");
        }

        public IEnumerable<string> Scopes { get { return this._scopes; } }
        public string Environment { get { return this._environment; } }
        public string Service { get { return this._service; } }
        public IDictionary<string, string> RequestProperties { get { return this._requestProperties; } }
        public TokenProvider.HandleTokenRefreshAsync TokenRefreshHandler { get { return this._tokenRefreshHandler; } }
        /// <summary>
        /// Factory-built providers receive a copy of the factory's events here, while the
        /// four-argument constructor supplies a fresh instance.
        /// </summary>
        public OAuth2ClientEvents Events { get { return this._events; } }
    }
}
