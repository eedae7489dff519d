/*
 * Forces TLS 1.2 before forwarding each request by setting ServicePointManager.SecurityProtocol.
 * This is a process-wide setting, so it affects every connection the process opens afterwards, not
 * only this pipeline.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace CallaRo.Core.Backend.Connectors.DelegatingHandlers
{
	internal class SecurityProtocolHandler : DelegatingHandler
	{
		/// <inheritdoc />
		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
			CancellationToken cancellationToken)
		{
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
			return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
		}
	}
}
