/*
 * Forces the process-wide TLS setting to TLS 1.2 alone before each request is forwarded.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.HttpHandlers
{
    internal class SecurityProtocolHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The assignment replaces any other enabled protocols and affects every connection in
            // the process, not just this client.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            return base.SendAsync(request, cancellationToken);
        }
    }
}
