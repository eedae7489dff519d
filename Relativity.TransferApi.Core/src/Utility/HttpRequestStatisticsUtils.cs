/*
 * Finishes the HTTP statistics for one transfer. For every module in the shared statistics
 * context, it takes out the entry stored under the transfer's CorrelationId, logs it with
 * structured properties, and forwards it to an observer as an HttpStatistics. The observer is
 * completed at the end of every call, even if the loop throws.
 */
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Logging;
using Serilog;
using System;

namespace Relativity.TransferApi.Core.Utility
{
	/// <inheritdoc cref="IHttpRequestStatisticsUtils"/>
	internal class HttpRequestStatisticsUtils : IHttpRequestStatisticsUtils
	{
		private readonly ILogger _logger;
		private readonly IHttpStatisticsContext _httpStatisticsContext;
		private readonly IObserver<HttpStatistics> _httpStatisticsObservable;

		public HttpRequestStatisticsUtils(ILogger logger, IHttpStatisticsContext httpStatisticsContext, IObserver<HttpStatistics> httpStatisticsObservable)
		{
			_logger = logger;
			_httpStatisticsContext = httpStatisticsContext;
			_httpStatisticsObservable = httpStatisticsObservable;
		}

		/// <inheritdoc cref="IHttpRequestStatisticsUtils"/>
		public void CompleteTransferStatistics(ITransfer transfer)
		{
			try
			{
				foreach (var pair in _httpStatisticsContext.ModuleTransferHttpStatisticsMap)
				{
					// TryRemove reads and deletes the entry in one step, so a second call for the
					// same transfer finds nothing; modules that recorded no requests for this
					// transfer are skipped.
					if (pair.Value.TryRemove(transfer.CorrelationId, out var statistics))
					{
						_logger.ForContext(LoggerProperty.HttpStatisticsOrigin, pair.Key, false)
						       .ForContext(LoggerProperty.TotalHttpRequestsCount, statistics.TotalRequestsCount, false)
						       .ForContext(LoggerProperty.SuccessHttpRequestsCount, statistics.SuccessRequestsCount, false)
						       .ForContext(LoggerProperty.HttpRequestsContentLength, statistics.RequestsContentLength, false)
						       .Warning($"HTTP statistics for source '{pair.Key}': total requests count={statistics.TotalRequestsCount}, success requests count={statistics.SuccessRequestsCount}, content size={statistics.RequestsContentLength}");
						_httpStatisticsObservable.OnNext(
							new HttpStatistics
							{
								Module = pair.Key,
								TotalRequestsCount = statistics.TotalRequestsCount,
								TotalRequestsLength = statistics.RequestsContentLength,
								SuccessfulRequestsCount = statistics.SuccessRequestsCount
							});
					}
				}
			}
			finally
			{
				// OnCompleted is sent once per call even when no module had statistics, so in that
				// case the observer sees completion with no OnNext before it.
				_httpStatisticsObservable.OnCompleted();
			}
		}
	}
}
