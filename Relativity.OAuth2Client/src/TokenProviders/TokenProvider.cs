/*
 * Caches one access token for a service and environment and refreshes it on demand.
 * GetAccessTokenAsync holds a one-slot semaphore while it checks expiry, so concurrent callers
 * wait and only the first one after expiry calls the refresh handler; the rest see the new token.
 * A good response stores the token with an expiry five seconds early and raises TokenRetrieved. A
 * failed one raises TokenRetrievalFailed and throws an exception chosen by HTTP status.
 * GetDelegatingHandler wraps an inner handler in an OAuthDelegatingHandler bound to this provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Relativity.Logging;
using Relativity.OAuth2Client.DelegatingHandler;
using Relativity.OAuth2Client.Events;
using Relativity.OAuth2Client.Exceptions;
using Relativity.OAuth2Client.IdentityModel.Client;
using Relativity.OAuth2Client.IdentityModel.Interfaces;
using Relativity.OAuth2Client.Interfaces;
using Relativity.OAuth2Client.Interfaces.Events;

namespace Relativity.OAuth2Client.TokenProviders
{
    public class TokenProvider : ITokenProvider, IDisposable
    {
        #region Statics and Constants

        /// <summary>
        /// Seconds cut from each token's lifetime: with ExpiresIn 3600, the token counts as expired
        /// after 3595 seconds.
        /// </summary>
        private const int EXPIRATION_BUFFER_IN_SECONDS = 5;
        #endregion

        #region Members

        private bool _disposed = false;
        /// <summary>
        /// Lazy, so the joined scope string is built once, on the first refresh or CondensedScopes
        /// read.
        /// </summary>
        private readonly Lazy<string> _condensedScopes;
        private readonly HandleTokenRefreshAsync _tokenRefreshHandler;
        /// <summary>
        /// With a capacity of one, only one caller at a time checks and refreshes the token.
        /// </summary>
        private readonly SemaphoreSlim _tokenSyncLock;
        private readonly IDelegatingHandlerFactory _handlerFactory;
        private OAuth2ClientEvents _concreteEvents;
        private ILog _logger = Log.Logger.ForContext<TokenProvider>();
        private System.Net.HttpStatusCode[] _credentialsErrorsStatuses = new System.Net.HttpStatusCode[]
        {
            System.Net.HttpStatusCode.BadRequest,
            System.Net.HttpStatusCode.Unauthorized,
            System.Net.HttpStatusCode.Forbidden
        };
        #endregion

        #region Properties
        public IEnumerable<string> Scopes { get; }
        public IOAuth2ClientEvents Events => _concreteEvents;
        public string CondensedScopes => this._condensedScopes.Value;
        public string Environment { get; }
        public string Service { get; }
        /// <summary>
        /// Null means there is no token yet, which IsExpired treats as expired; the setter is
        /// public, so a past value forces the next call to refresh.
        /// </summary>
        public DateTime? Expiration { get; set; }
        internal IDictionary<string, string> RequestProperties { get; set; }
        internal string Token { get; set; }

        #endregion

        #region Constructors
        /// <summary>
        /// Seeds the provider with a token that was already obtained; the events object built by
        /// these options has no subscribers yet, so the TokenRetrieved raised here reaches nobody.
        /// </summary>
        internal TokenProvider(
            IEnumerable<string> scopes,
            string environment,
            string service,
            TokenResponse tokenResponse,
            HandleTokenRefreshAsync tokenRefreshHandler)
            :
            this(new TokenProviderOptions(scopes, environment, service, tokenRefreshHandler))
        {
            _logger.LogInformation("Initializing Tokenprovider.");
            ResponseRecieved(tokenResponse);
        }

        internal TokenProvider(
            TokenProviderOptions tokenProviderOptions)
        {
            _logger.LogInformation("TokenProvider Initialization.");
            Environment = tokenProviderOptions.Environment;
            Service = tokenProviderOptions.Service;
            _tokenSyncLock = new SemaphoreSlim(1, 1);
            _tokenRefreshHandler = tokenProviderOptions.TokenRefreshHandler;
            _concreteEvents = tokenProviderOptions.Events;
            // Passing this binds every handler from GetDelegatingHandler to this provider.
            _handlerFactory = new DelegatingHandlerFactory(this);
            Scopes = tokenProviderOptions.Scopes;
            _condensedScopes = new Lazy<string>(CondenseScopes);
            RequestProperties = tokenProviderOptions.RequestProperties;
            // The caller's dictionary is modified in place, not copied; on a standard Dictionary,
            // Add throws ArgumentException if a "service" or "environment" key is already present.
            RequestProperties.Add(
                "service",
                tokenProviderOptions.Service);
            RequestProperties.Add(
                "environment",
                tokenProviderOptions.Environment);
            _logger.LogInformation("TokenProvider Initialization completed.");
        }
        #endregion

        #region Interface Implementation
        #region Public Token Request Methods
        public async Task<string> GetAccessTokenAsync() => await this.GetAccessTokenAsync(CancellationToken.None).ConfigureAwait(false);

        public async Task<string> GetAccessTokenAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Access token requested.");
            // A token that is already cancelled skips the lock and the refresh and returns
            // whatever Token holds, which is null before the first successful retrieval.
            if (!cancellationToken.IsCancellationRequested)
            {  //Async waits to avoid locking the thread
                // If cancellation fires while waiting, WaitAsync throws OperationCanceledException
                // before the try, so no Release runs for a slot that was never taken.
                await this._tokenSyncLock.WaitAsync(cancellationToken).ConfigureAwait(false);
                {
                    _logger.LogInformation(
                                           "Cancellation not requested. Task enters the Semaphore. Semaphore current Count : {CurrentCount}",
                                           _tokenSyncLock.CurrentCount);
                    try
                    {
                        // Callers that waited while another caller refreshed find the token fresh
                        // and fall through without a second request.
                        if (IsExpired())
                        {
                            _concreteEvents.RaiseTokenRequested(this);
                            ITokenResponse response = await _tokenRefreshHandler(CondensedScopes, RequestProperties, cancellationToken)
                                                          .ConfigureAwait(false);
                            _logger.LogInformation("Token is expired. New token requested.");
                            // Success needs a non-null response that is not an error and carries
                            // an access token; anything else, including a null response, goes to
                            // the failure path, which always throws.
                            if (response != null && !response.IsError && response.AccessToken != null)
                            {
                                ResponseRecieved(response);
                            }
                            else
                            {
                               HandleFailedTokenRetrieval(
                                                          response);
                            }
                        }
                    }
                    finally
                    {
                        // The finally block releases the slot on success and also when the refresh
                        // or failure handling throws, so later callers are not blocked.
                        this._tokenSyncLock.Release();
                        _logger.LogInformation(
                                               "Task releases the Semaphore. Semaphore Current Count : {CurrentCount}",
                                               _tokenSyncLock.CurrentCount);
                    }
                }
            }

            return this.Token;
        }

        /// <summary>
        /// Raises TokenRetrievalFailed before throwing, then picks the exception. A 400, 401 or 403
        /// gives CredentialsException. Any other non-OK status gives
        /// IdentityProviderConnectionException with the response's exception inside. A null
        /// response, or an OK status with an error or no token, gives OAuth2ClientException.
        /// </summary>
        private void HandleFailedTokenRetrieval(ITokenResponse response)
        {
            _logger.LogError(
                             "Token retrieval failed for service and environment with error {error}",
                             response?.Error);
            this._concreteEvents.RaiseTokenRetrievalFailed(
                                                           this,
                                                           response);
            // With a null response, the message ends after the colon and space.
            string message = "Failed to retrieve access token: " + response?.Error;
            if (response != null && _credentialsErrorsStatuses.Contains(response.HttpStatusCode))
            {
                throw new CredentialsException(message);
            }
            if (response != null && response.HttpStatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new IdentityProviderConnectionException(
                                                              message,
                                                              response.Exception,
                                                              response.HttpStatusCode);
            }

            throw new OAuth2ClientException(
                                            message,
                                            response?.Exception);
        }
        #endregion

        #region Internal Functions

        /// <summary>
        /// Appends a space after every scope, so ["read", "write"] becomes "read write " with a
        /// trailing space; no scopes give an empty string.
        /// </summary>
        private string CondenseScopes()
        {
            var returnScopes = string.Empty;
            if (Scopes.Any())
            {
                var joinedScopes = new StringBuilder();
                foreach (var scope in Scopes)
                {
                    joinedScopes.Append(scope);
                    joinedScopes.Append(" ");
                }

                returnScopes = joinedScopes.ToString();
            }

            return returnScopes;
        }

        internal bool IsExpired()
        {
            _logger.LogInformation("Check if Token is expired.Expiration time {Expiration}", this.Expiration);
            bool currentTokenExpired;
            if (this.Expiration.HasValue)
            {
                // An expiry equal to the current time already counts as expired.
                int currentExpirationState = this.Expiration.Value.CompareTo(DateTime.UtcNow);
                currentTokenExpired = currentExpirationState <= 0;
            }
            else
            {
                currentTokenExpired = true;
            }

            return currentTokenExpired;
        }
        #endregion

        #region Private/Protected Members

        /// <summary>
        /// Token and Expiration are set before TokenRetrieved is raised, so subscribers see the new
        /// values. An ExpiresIn of 5 or less yields an expiry at or before now, so the very next
        /// call refreshes again.
        /// </summary>
        protected void ResponseRecieved(ITokenResponse response)

        {
            this.Token = response.AccessToken;
            long expirationSeconds =
                response.ExpiresIn
                - EXPIRATION_BUFFER_IN_SECONDS;

            this.Expiration = DateTime.UtcNow.AddSeconds(expirationSeconds);

            this._logger.LogInformation(
                                        "Response received for requested token. New expiry time - {Expiration}.",
                                        this.Expiration);
            this._concreteEvents.RaiseTokenRetrieved(this, response);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc />
        protected virtual void Dispose(bool disposing)
        {
            // A second call does nothing; after disposal the semaphore is gone, so WaitAsync in
            // GetAccessTokenAsync throws ObjectDisposedException.
            if (disposing && !this._disposed)
            {
                this._disposed = true;
                _tokenSyncLock.Dispose();
            }
        }
        #endregion
        public System.Net.Http.DelegatingHandler GetDelegatingHandler()
        {
            // A new HttpClientHandler is created on each call to serve as the innermost handler.
            return this.GetDelegatingHandler(new HttpClientHandler());
        }

        public System.Net.Http.DelegatingHandler GetDelegatingHandler(HttpMessageHandler innerHttpMessageHandler)
        {
            var returnHandler = this._handlerFactory.GetDelegatingHandler(innerHttpMessageHandler);
            this._logger.LogInformation("Obtained the OAuthDelegatingHandler that will apply tokens to requests passed through it.");

            return returnHandler;
        }

        #endregion

        #region Inner Classes
        /// <summary>
        /// Refresh function supplied by the factory. The scopes arrive as the condensed
        /// space-joined string, and the properties arrive as RequestProperties, including the added
        /// service and environment entries.
        /// </summary>
        internal delegate Task<ITokenResponse> HandleTokenRefreshAsync(
            string scopes,
            IDictionary<string, string> properties,
            CancellationToken cancellationToken);
        #endregion
    }
}
