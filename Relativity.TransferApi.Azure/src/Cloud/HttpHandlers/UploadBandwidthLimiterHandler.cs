/*
 * Throttles outgoing requests by taking payload-sized capacity from a shared synchronizer before
 * sending and holding it until the response returns.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Azure.Interfaces.Synchronizators.Base;

namespace Relativity.TransferApi.Azure.Cloud.HttpHandlers
{
	internal class UploadBandwidthLimiterHandler : DelegatingHandler
	{
		private readonly ISynchronizer _synchronizer;

		public UploadBandwidthLimiterHandler(ISynchronizer synchronizer)
		{
			_synchronizer = synchronizer;
		}

		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			// Requests without a known content length count as one unit.
			var payloadSize = request.Content?.Headers?.ContentLength ?? 1L;

			// Raises the limit to fit an oversized payload, e.g. a limit of 1000 and a 4096-byte
			// body set it to 4096.
			if (payloadSize > _synchronizer.Limit)
			{
				_synchronizer.SetLimit(payloadSize);
			}

			using (await _synchronizer.AcquireAsync(payloadSize, cancellationToken).ConfigureAwait(false))
			{
				return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
			}
		}
	}
}
