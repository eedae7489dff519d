/*
 * Assembles the HTTP handler chain for file transfers, choosing optional layers from the transfer
 * options, direction and a feature toggle. Handlers are added innermost first, so a request enters
 * at correlation id decoration and request tracking, then the protocol, expect-continue and
 * timeout handlers, the optional timeout retry, logging, statistics and authentication, and
 * reaches the bandwidth limiter last when one is configured.
 */
using System;
using System.Net.Http;
using Polly;
using Relativity.TransferApi.Azure.Cloud.Adapters;
using Relativity.TransferApi.Azure.Cloud.Extensions;
using Relativity.TransferApi.Azure.Cloud.HttpHandlers;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Azure.Interfaces.Cloud.HttpHandlers;
using Relativity.TransferApi.Azure.Synchronizators.Base;
using Relativity.TransferApi.Azure.Toggles;
using Relativity.TransferApi.Core.HttpHandlers;
using Relativity.TransferApi.Core.Interfaces.Toggles;
using Relativity.TransferApi.Core.Telemetry;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Exceptions;
using Serilog;

namespace Relativity.TransferApi.Azure.Cloud.HttpPipelines
{
	internal class TransferHttpPipelineProvider : IHttpPipelineProvider
	{
		private const string _FILE_TRANSFER_MODULE_NAME = "File Transfer HTTP statistics";

		private readonly Guid _correlationId;
		private readonly IHttpPipelineBuilder _httpPipelineBuilder;
		private readonly ILogger _logger;
		private readonly ITimeoutRetryPolicyProvider _timeoutRetryPolicyProvider;
		private readonly IToggleProvider _toggleProvider;
		private readonly IAuthenticationService _authenticationService;
		private readonly TransferOptions _transferOptions;
		private readonly TransferDirection _transferDirection;

		public TransferHttpPipelineProvider(
			Guid correlationId,
			IHttpPipelineBuilder httpPipelineBuilder,
			IToggleProvider toggleProvider,
			ILogger logger,
			ITimeoutRetryPolicyProvider timeoutRetryPolicyProvider,
			IAuthenticationService authenticationService,
			TransferOptions transferOptions,
			TransferDirection transferDirection)
		{
			_correlationId = correlationId;
			_httpPipelineBuilder = httpPipelineBuilder;
			_toggleProvider = toggleProvider;
			_logger = logger;
			_timeoutRetryPolicyProvider = timeoutRetryPolicyProvider;
			_authenticationService = authenticationService;
			_transferOptions = transferOptions;
			_transferDirection = transferDirection;
		}

		public DelegatingHandler GetHttpPipeline()
		{
			// Only uploads with a speed cap get a limiter; the cap times 1,000,000 is treated as
			// bits and converted to bytes, so 8 gives 8,000,000 bits and a limit of 1,000,000
			// bytes.
			if (_transferOptions.MaximumUploadSpeed.HasValue && _transferDirection == TransferDirection.Upload)
			{
				var bandwidthLimiterHandler =
					new UploadBandwidthLimiterHandler(
						new SynchronizerWithTimer(
							(long)ByteSizeLib.ByteSize.FromBits(_transferOptions.MaximumUploadSpeed.Value * 1000000L).Bytes, _logger));

				_httpPipelineBuilder.AddAsOuterHandler(bandwidthLimiterHandler);
			}

			// Downloads also get the range adapter, so the slots a request takes come from its
			// headers.
			if (_transferOptions.MaximumDownloadSpeed.HasValue && _transferDirection == TransferDirection.Download)
			{
				var bandwidthLimiterHandler =
					new DownloadBandwidthLimiterHandler(
						new SynchronizerWithTimer(
							(long)ByteSizeLib.ByteSize.FromBits(_transferOptions.MaximumDownloadSpeed.Value * 1000000L).Bytes, _logger),
						new HttpRequestRangeAdapter());

				_httpPipelineBuilder.AddAsOuterHandler(bandwidthLimiterHandler);
			}

			// The limiter lies inside authentication, so each resend after a credential refresh
			// takes limiter slots again.
			_httpPipelineBuilder.AddAsOuterHandler(new AzureStorageAuthenticationHandler(_authenticationService, _logger))
				.AddAsOuterHandler(new HttpRequestsStatisticsHandler(_FILE_TRANSFER_MODULE_NAME, HttpStatisticsContext.Instance))
				.AddAsOuterHandler(new RequestLoggingHandler(_logger));

			// With the toggle on, the timeout retry wraps logging, statistics and authentication,
			// so each retried attempt is logged and counted again.
			if (_toggleProvider.IsEnabled<HttpRequestsTimeoutRetryFeature>())
			{
				void OnTimeoutRetry(Exception exception, int retryCount, int maxRetry)
				{
					// Only a TransferTimeoutException carries the request; any other exception
					// leaves it null for the log call.
					var httpRequest = (exception as TransferTimeoutException)?.HttpRequest;
					_logger.WithRequestId(httpRequest).Information($"Timeout occurred. Retrying {retryCount}/{maxRetry}..");
				}

				IAsyncPolicy timeoutRetryPolicy = _timeoutRetryPolicyProvider.Create(
					TransferConstants.HttpRequestRetryCount, OnTimeoutRetry);

				_httpPipelineBuilder.AddAsOuterHandler(new RetryOnTimeoutHandler(_logger, timeoutRetryPolicy,
					TransferConstants.HttpRequestTimeout));
			}

			// Request tracking sits outside logging, so the request id is set before the logging
			// handler reads it.
			_httpPipelineBuilder.AddAsOuterHandler(new TimeoutAdapterHandler(_logger))
				.AddAsOuterHandler(new ExpectContinueHandler())
				.AddAsOuterHandler(new SecurityProtocolHandler())
				.AddAsOuterHandler(new RequestTrackingHandler())
				.AddAsOuterHandler(new CorrelationIdDecorationHandler(_correlationId));

			return _httpPipelineBuilder.Build();
		}
	}
}
