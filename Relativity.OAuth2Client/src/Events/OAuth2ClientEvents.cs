/*
 * Holds the client's public events and the internal Raise methods that build each event's
 * arguments, log, and invoke subscribers. A factory owns one instance, and every provider it
 * creates gets a copy made by the copy constructor. Subscribers present on the factory at that
 * moment also hear that provider's token events, while subscribers added later hear only the
 * factory's own TokenProviderCreated. When no handler is attached, a Raise method still builds its
 * arguments and logs but invokes nothing.
 */
using System;
using Relativity.Logging;
using Relativity.OAuth2Client.IdentityModel.Interfaces;
using Relativity.OAuth2Client.Interfaces;
using Relativity.OAuth2Client.Interfaces.Events;

namespace Relativity.OAuth2Client.Events
{
    public class OAuth2ClientEvents : IOAuth2ClientEvents
    {
        private ILog _logger = Log.Logger.ForContext<OAuth2ClientEvents>();

        internal OAuth2ClientEvents()
        {
        }

        /// <summary>
        /// Delegates are immutable, so += takes the source's current invocation list; handlers
        /// later added to or removed from the source do not reach this copy, and the reverse holds
        /// too.
        /// </summary>
        internal OAuth2ClientEvents(OAuth2ClientEvents events)
        {
            _logger.LogInformation("Initializing a new instance of the OAuth2ClientEvents class.");
            TokenProviderCreated += events.TokenProviderCreated;
            TokenRetrieved += events.TokenRetrieved;
            TokenRetrievalFailed += events.TokenRetrievalFailed;
            Error += events.Error;
            TokenRequested += events.TokenRequested;
            _logger.LogInformation("Initialized a new instance of the OAuth2ClientEvents class and assigned event methods.");
        }

        public event TokenProviderCreatedHandler TokenProviderCreated;
        public event TokenRequestedHandler TokenRequested;
        public event TokenResponseHandler TokenRetrieved;
        public event TokenResponseHandler TokenRetrievalFailed;
        public event ClientErrorHandler Error;

        internal void RaiseTokenProviderCreated(
            object sender,
            ITokenProvider createdProvider)
        {
            // Copying the event to a local before invoking means a concurrent unsubscribe cannot
            // clear it between the null check and the call.
            TokenProviderCreatedHandler handler = this.TokenProviderCreated;

            // createdProvider must be non-null because its Service and Environment are read here,
            // before any subscriber check.
            string message = "New Token Provider Created for service " + createdProvider.Service +
                                      " and environment " + createdProvider.Environment;
            var eventArgs = new TokenProviderCreatedEventArgs(
                                            message,
                                            createdProvider);
            _logger.LogInformation("New Token Provider Created for service.");
            handler?.Invoke(
                       sender,
                       eventArgs);
        }

        internal void RaiseTokenRetrieved(ITokenProvider sender, ITokenResponse response)
        {
            TokenResponseHandler handler = this.TokenRetrieved;
            // The sender's Service and Environment go into the message, so sender must be non-null
            // even when nobody is subscribed.
            string message = "Token successfully retrived for service " + sender.Service +
                                      " and environment " + sender.Environment;
            var eventArgs = new TokenResponseEventArgs(response,
                                             message);
            _logger.LogInformation("Token Successfully retrieved.");
            handler?.Invoke(
                       sender,
                       eventArgs);
        }

        internal void RaiseTokenRequested(ITokenProvider sender)
        {
            TokenRequestedHandler handler = this.TokenRequested;
            string message = "Token requested";
            var eventArgs = new TokenRequestEventArgs(message);
            _logger.LogInformation("Token Requested for Service.");
            handler?.Invoke(
                       sender,
                       eventArgs);
        }

        /// <summary>
        /// TokenProvider calls this before it throws; response may be null, and the args then carry
        /// a null Response.
        /// </summary>
        internal void RaiseTokenRetrievalFailed(ITokenProvider sender, ITokenResponse response)
        {
            TokenResponseHandler handler = this.TokenRetrievalFailed;
            string message = "Token retrieval failed for service " + sender.Service +
                             " and environment " + sender.Environment;
            var eventArgs = new TokenResponseEventArgs(response,
                                                       message);
            handler?.Invoke(
                            sender,
                            eventArgs);
        }

        /// <summary>
        /// The exception is logged under a fixed text; the caller's message reaches subscribers
        /// only through the args.
        /// </summary>
        internal void RaiseError(object sender,
                                        string message,
                                        Exception exception)
        {
            ClientErrorHandler handler = this.Error;
            var eventArgs = new OAuth2ClientErrorArgs(
                                                      message,
                                                      exception);
            _logger.LogError(exception,"Failed sending Http Request to Server.");
            handler?.Invoke(sender,
                            eventArgs);
        }
    }
}
