/*
 * Builds a Refit client for TService inside a new generic host on each Create call, so every call
 * gets its own service provider and handler chain. The supplied providers, logger and
 * authentication provider are registered as scoped instances, and the handler types take their
 * dependencies from there. Handlers are added outermost first, with the optional extra handler
 * added last. The HttpClient's own timeout is turned off, and the request timeout given to the
 * factory goes to RetryOnTimeoutHandler instead.
 */
using System;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Refit;
using CallaRo.Core.Backend.Connectors.DelegatingHandlers;
using CallaRo.Core.Interfaces.Backend.Connectors;
using CallaRo.Core.Interfaces.Utility.Policies;
using CallaRo.Core.Utility.Policies;
using CallaRo.Interfaces.Authentication;
using Serilog;

namespace CallaRo.Core.Backend.Connectors
{
    internal sealed class RestServiceFactory<TService> : IRestServiceFactory<TService> where TService : class
    {
        private readonly IAuthenticationRetryPolicyProvider _authenticationRetryPolicyProvider;
        private readonly Func<DelegatingHandler> _delegatingHandler;
        private readonly ILogger _logger;
        private readonly ITransientHttpErrorPolicyProvider _transientHttpErrorPolicyProvider;
        private readonly ITimeoutRetryPolicyProvider _timeoutRetryPolicyProvider;
        /// <summary>
        /// Timeout for a single request, passed to RetryOnTimeoutHandler rather than set on the
        /// HttpClient.
        /// </summary>
        private readonly TimeSpan _requestTimeout;

        /// <summary>
        /// Public entry point; it chains to the internal constructor with a null handler factory,
        /// so no extra handler is added.
        /// </summary>
        public RestServiceFactory(
            IAuthenticationRetryPolicyProvider authenticationRetryPolicyProvider,
            ITransientHttpErrorPolicyProvider transientHttpErrorPolicyProvider,
            ITimeoutRetryPolicyProvider timeoutRetryPolicyProvider,
            TimeSpan requestTimeout,
            ILogger logger) : this(authenticationRetryPolicyProvider, transientHttpErrorPolicyProvider, timeoutRetryPolicyProvider, requestTimeout, logger, null)
        {
            
        }
        
        /// <summary>
        /// A null delegatingHandler means no extra handler is appended to the pipeline; otherwise it
        /// is called for a new handler each time the pipeline is built.
        /// </summary>
        internal RestServiceFactory(
            IAuthenticationRetryPolicyProvider authenticationRetryPolicyProvider,
            ITransientHttpErrorPolicyProvider transientHttpErrorPolicyProvider,
            ITimeoutRetryPolicyProvider timeoutRetryPolicyProvider,
            TimeSpan requestTimeout,
            ILogger logger,
            Func<DelegatingHandler> delegatingHandler)
        {
            _authenticationRetryPolicyProvider = authenticationRetryPolicyProvider;
            _transientHttpErrorPolicyProvider = transientHttpErrorPolicyProvider;
            _timeoutRetryPolicyProvider = timeoutRetryPolicyProvider;
            _requestTimeout = requestTimeout;
            _logger = logger;
            _delegatingHandler = delegatingHandler;
        }
        
        public TService Create(
            IRelativityAuthenticationProvider relOneAuthenticationProvider,
            Refit.RefitSettings refitSettings = null)
        {
            // Resolving TService from the built host returns the client that AddRefitClient
            // registered; each call builds a new host and a new client.
            return new HostBuilder()
                .ConfigureServices((c, services) =>
                {
                    var httpClientBuilder = AddRefitClientWithSettings(services, refitSettings)
                        .ConfigureHttpClient(r =>
                        {
                            // An infinite HttpClient timeout stops its default 100-second limit
                            // from covering the whole send, retries included, so only the timeout
                            // handler limits each request.
                            r.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
                            r.BaseAddress = relOneAuthenticationProvider.BaseAddress;
                        })
                        .AddHttpMessageHandler(_ => new RetryOnTimeoutHandler(_logger, _timeoutRetryPolicyProvider, _requestTimeout))
                        .AddHttpMessageHandler<SecurityProtocolHandler>()
                        .AddHttpMessageHandler<DiagnosticsHandler>()
                        .AddHttpMessageHandler<TransientErrorsHandler>()
                        .AddHttpMessageHandler<AuthenticationHandler>()
                        .AddHttpMessageHandler<ResponseToExceptionAdapterHandler>();

                    // Called after the fixed chain, so any extra handler sits innermost, closest
                    // to the primary HTTP handler.
                    AddHandlerIfExists(httpClientBuilder);

                    // Each of these lambdas returns the same object the factory holds, so every
                    // scope gets the factory's own instances, registered under the type each
                    // lambda returns.
                    services.AddScoped(_ => relOneAuthenticationProvider);
                    services.AddScoped(_ => _timeoutRetryPolicyProvider);
                    services.AddScoped(_ => _authenticationRetryPolicyProvider);
                    services.AddScoped(_ => _logger);
                    services.AddScoped(_ => _transientHttpErrorPolicyProvider);
                    // Concrete handler types are registered so the typed AddHttpMessageHandler
                    // calls above can resolve them from the container.
                    services.AddScoped<RetryOnTimeoutHandler>();
                    services.AddScoped<SecurityProtocolHandler>();
                    services.AddScoped<AuthenticationRetryPolicyProvider>();
                    services.AddScoped<ResponseToExceptionAdapterHandler>();
                    services.AddScoped<DiagnosticsHandler>();
                    services.AddScoped<TransientErrorsHandler>();
                    services.AddScoped<AuthenticationHandler>();
                }).Build().Services.GetService<TService>();
        }

        /// <summary>
        /// Each pipeline build gets a new handler from the factory, as a handler instance can sit
        /// in only one pipeline.
        /// </summary>
        private void AddHandlerIfExists(IHttpClientBuilder httpClientBuilder)
        {
            // A null factory means the chain stays as built above.
            if (_delegatingHandler == null)
                return;

            httpClientBuilder.AddHttpMessageHandler(_delegatingHandler);
        }

        /// <summary>
        /// A null refitSettings uses the overload without settings, so Refit keeps its default
        /// settings.
        /// </summary>
        private static IHttpClientBuilder AddRefitClientWithSettings(IServiceCollection services, Refit.RefitSettings refitSettings)
        {
            if (refitSettings == null)
                return services.AddRefitClient<TService>();
            
            return services.AddRefitClient<TService>(refitSettings);
        }
    }
}
