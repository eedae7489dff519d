/*
 * Stamps each outgoing request with a request id before passing it on, so inner handlers such as
 * the logger can read it.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Extensions;

namespace Relativity.TransferApi.Azure.Cloud.HttpHandlers
{
	internal class RequestTrackingHandler : DelegatingHandler
	{
		protected override Task<HttpResponseMessage> SendAsync(
			HttpRequestMessage request,
			CancellationToken cancellationToken)
		{
			request.SetRequestId();
			return base.SendAsync(request, cancellationToken);
		}
	}
}
