/*
 * Stamps every outgoing request with one correlation id, fixed at construction, then hands the
 * request on down the handler chain.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Extensions;

namespace Relativity.TransferApi.Core.HttpHandlers
{
    internal class CorrelationIdDecorationHandler : DelegatingHandler
    {
        private readonly Guid _correlationId;

        public CorrelationIdDecorationHandler(Guid correlationId)
        {
            _correlationId = correlationId;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The id is set before forwarding so that handlers further down the chain, and the
            // transport itself, see it on the request.
            request.SetRequestCorrelationId(_correlationId);

            return base.SendAsync(request, cancellationToken);
        }
    }
}
