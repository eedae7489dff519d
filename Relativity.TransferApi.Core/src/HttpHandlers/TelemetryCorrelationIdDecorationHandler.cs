/*
 * Lifts a correlation id out of a JSON request body, when the body carries one, and stamps it onto
 * the request before forwarding. Requests without a body, or whose body lacks the id, pass through
 * unchanged.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Extensions;

namespace Relativity.TransferApi.Core.HttpHandlers
{
	internal class TelemetryCorrelationIdDecorationHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Guid? correlationId = ExtractCorrelationId(request);

            if (correlationId.HasValue)
            {
                request.SetRequestCorrelationId(correlationId.Value);
            }

            return base.SendAsync(request, cancellationToken);
        }

        private static Guid? ExtractCorrelationId(HttpRequestMessage request)
        {
            if (request.Content == null)
            {
                return null;
            }

            Guid? correlationId;

            try
            {
                // Reads the whole body synchronously. For a body such as
                // {"Metric":{"CustomData":{"CorrelationID":"<guid>"}}}, each GetProperty call
                // descends one level, matching names case-sensitively.
                JsonElement data = JsonDocument.Parse(request.Content.ReadAsStringAsync().Result).RootElement;
                data = data.GetProperty("Metric");
                data = data.GetProperty("CustomData");
                data = data.GetProperty("CorrelationID");

                correlationId = data.GetGuid();
            }
            catch
            {
                // Any failure, such as a body that is not JSON, a missing level or a value that is
                // not a GUID, simply means no id is set.
                correlationId = null;
            }

            return correlationId;
        }
    }
}
