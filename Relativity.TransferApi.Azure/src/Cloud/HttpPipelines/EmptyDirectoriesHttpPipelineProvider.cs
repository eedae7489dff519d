/*
 * Builds the HTTP handler chain used while creating empty directories: credential refresh
 * innermost, then statistics collection, then correlation id decoration outermost. A request
 * passes through them in the reverse of the order they are added.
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
	internal sealed class EmptyDirectoriesHttpPipelineProvider : IHttpPipelineProvider
	{
		private const string _EMPTY_DIRECTORIES_MODULE_NAME = "Empty Directories Creation HTTP statistics";

		private readonly Guid _correlationId;
		private readonly IHttpPipelineBuilder _httpPipelineBuilder;
		private readonly IAuthenticationService _authenticationService;
		private readonly ILogger _logger;

		public EmptyDirectoriesHttpPipelineProvider(IHttpPipelineBuilder httpPipelineBuilder,
			IAuthenticationService authenticationService,
			ILogger logger,
			Guid correlationId
		)
		{
			_httpPipelineBuilder = httpPipelineBuilder;
			_authenticationService = authenticationService;
			_logger = logger;
			_correlationId = correlationId;
		}

		public DelegatingHandler GetHttpPipeline()
		{
			// The statistics handler sits outside the authentication handler, so resends after a
			// credential refresh happen beneath it and do not pass through it again; the
			// correlation id is applied before anything else.
			_httpPipelineBuilder
				.AddAsOuterHandler(new AzureStorageAuthenticationHandler(_authenticationService, _logger))
				.AddAsOuterHandler(new HttpRequestsStatisticsHandler(_EMPTY_DIRECTORIES_MODULE_NAME, HttpStatisticsContext.Instance))
				.AddAsOuterHandler(new CorrelationIdDecorationHandler(_correlationId));
			return _httpPipelineBuilder.Build();
		}
	}
}
