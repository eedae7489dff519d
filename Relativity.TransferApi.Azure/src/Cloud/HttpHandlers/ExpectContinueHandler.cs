using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Azure.Cloud.HttpHandlers
{
	/// <summary>
	/// Turns off the "Expect: 100-continue" header on outgoing requests.
	/// </summary>
	/// <remarks>https://docs.microsoft.com/en-us/openspecs/office_protocols/ms-asws/f3ff0d53-041f-4c77-8a9c-20ecd2de8060
	/// Server that doesn't support "100 continue" could return error.
	/// </remarks>
	internal class ExpectContinueHandler : DelegatingHandler
	{
		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			// This overwrites any Expect: 100-continue set by an inner SDK, so the body is sent
			// without waiting for the server.
			request.Headers.ExpectContinue = false;
			return base.SendAsync(request, cancellationToken);
		}
	}
}
