/*
 * Builds the HTTP handler chain for remote enumeration, with the same three layers as the
 * empty-directory pipeline but with statistics recorded under the enumeration module name.
 */
using System;
using System.Net.Http;
using Relativity.TransferApi.Azure.Cloud.HttpHandlers;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Azure.Interfaces.Cloud.HttpHandlers;
using Relativity.TransferApi.Core.HttpHandlers;
using Relativity.TransferApi.Core.Telemetry;
using Serilog;

namespace Relativity.TransferApi.Azure.Cloud.HttpPipelines
{
	internal sealed class EnumerationHttpPipelineProvider : IHttpPipelineProvider
    {
        /// <summary>
        /// Label under which the statistics handler records this pipeline's request figures.
        /// </summary>
        private const string _REMOTE_ENUMERATION_MODULE_NAME = "Remote enumeration HTTP statistics";

        private readonly Guid _correlationId;
        private readonly IHttpPipelineBuilder _httpPipelineBuilder;
        private readonly IAuthenticationService _authenticationService;
        private readonly ILogger _logger;

        public EnumerationHttpPipelineProvider(
            IHttpPipelineBuilder httpPipelineBuilder,
            Guid correlationId,
            IAuthenticationService authenticationService,
            ILogger logger
            )
        {
            _httpPipelineBuilder = httpPipelineBuilder;
            _correlationId = correlationId;
            _authenticationService = authenticationService;
            _logger = logger;
        }

        public DelegatingHandler GetHttpPipeline()
        {
            // Each call wraps the previous one, so the correlation id handler is entered first and
            // the authentication handler last; the authentication handler's resends after a
            // credential refresh stay below the statistics handler.
            _httpPipelineBuilder
                .AddAsOuterHandler(new AzureStorageAuthenticationHandler(_authenticationService, _logger))
                .AddAsOuterHandler(new HttpRequestsStatisticsHandler(_REMOTE_ENUMERATION_MODULE_NAME, HttpStatisticsContext.Instance))
                .AddAsOuterHandler(new CorrelationIdDecorationHandler(_correlationId));
            return _httpPipelineBuilder.Build();
        }
    }
}
