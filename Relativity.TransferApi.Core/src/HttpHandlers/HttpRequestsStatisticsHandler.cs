/*
 * Counts HTTP requests per module and correlation id in a shared statistics context as they pass
 * through the handler chain. Each request is counted once as attempted before it is forwarded. It
 * is counted again, together with its request body size, only when a success status comes back.
 * The correlation id is read back from the request, so a handler that stamps it must sit earlier
 * in the chain for the id to be present.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.HttpHandlers
{
    internal class HttpRequestsStatisticsHandler : DelegatingHandler
    {
        private readonly IHttpStatisticsContext _statisticsContext;

        public HttpRequestsStatisticsHandler(string moduleName, IHttpStatisticsContext statisticsContext)
        {
            ModuleName = moduleName;
            _statisticsContext = statisticsContext;
        }

        private string ModuleName { get; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            IncrementTotalRequests(request);

            // If the inner handlers throw, the attempt has already been counted but no success is
            // recorded, and the exception propagates unchanged.
            var response =
                await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

            // IsSuccessStatusCode covers only 2xx codes, so a 404 or 500 response is returned to
            // the caller but adds nothing to the success statistics.
            if (response.IsSuccessStatusCode)
            {
                AddSuccessRequestsStatistics(request);
            }

            return response;
        }

        private void IncrementTotalRequests(HttpRequestMessage request)
        {
            _statisticsContext.IncrementTotalRequests(
                ModuleName,
                GetCorrelationId(request));
        }

        private void AddSuccessRequestsStatistics(HttpRequestMessage request)
        {
            _statisticsContext.AddSuccessRequestsStatistics(
                ModuleName,
                GetCorrelationId(request),
                GetContentLength(request));
        }

        private static long GetContentLength(HttpRequestMessage request)
        {
            // Uses the request body's declared length, not the response's. A request without a
            // body, or with an unknown length, contributes 0.
            return request.Content?.Headers.ContentLength ?? 0;
        }

        private static Guid GetCorrelationId(HttpRequestMessage request)
        {
            return request.GetRequestCorrelationId();
        }
    }
}
