/*
 * Writes a verbose log entry before and after each request, both tagged with the request id, so
 * one request's start and finish entries can be matched.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Azure.Cloud.Extensions;
using Relativity.TransferApi.Azure.Logging;
using Serilog;

namespace Relativity.TransferApi.Azure.Cloud.HttpHandlers
{
	internal class RequestLoggingHandler : DelegatingHandler
    {
        private readonly ILogger _logger;

        public RequestLoggingHandler(ILogger logger)
        {
            _logger = logger;
        }

		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
			CancellationToken cancellationToken)
		{
			var startTime = DateTime.UtcNow;

			_logger.WithRequestId(request).WithHttpHeaders(request).WithHttpMethod(request).WithContentLength(request)
				.ForContext(AzureLoggerProperty.RequestStartTime, startTime).Verbose("Starting to send http request message");

			// If the inner handler throws, the exception passes straight through and no finish
			// entry is written.
			HttpResponseMessage response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

			var endTime = DateTime.UtcNow;

			// Duration is end minus start; for example, 10:00:00.000 to 10:00:00.250 gives a 250
			// ms TimeSpan.
			_logger.WithRequestId(request)
				.ForContext(AzureLoggerProperty.RequestEndTime, endTime)
				.ForContext(AzureLoggerProperty.RequestDurationTime, endTime - startTime)
				.WithHttpStatusCode(response).WithContentLength(response).Verbose("Finished sending http request");

			return response;
		}
    }
}
