/*
 * Throttles downloads by taking synchronizer slots sized from each request's headers before
 * sending it, and releasing them once the inner handler has returned a response. The slot count
 * comes from the range adapter, and the synchronizer's limit is raised whenever a single request
 * asks for more than it.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Azure.Cloud.Adapters;
using Relativity.TransferApi.Azure.Interfaces.Synchronizators.Base;

namespace Relativity.TransferApi.Azure.Cloud.HttpHandlers
{
	internal class DownloadBandwidthLimiterHandler : DelegatingHandler
	{
		private readonly ISynchronizer _synchronizer;
		private readonly HttpRequestRangeAdapter _httpRequestRangeAdapter;

		public DownloadBandwidthLimiterHandler(ISynchronizer synchronizer, HttpRequestRangeAdapter httpRequestRangeAdapter)
		{
			_synchronizer = synchronizer;
			_httpRequestRangeAdapter = httpRequestRangeAdapter;
		}

		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			// Missing headers count as one slot; otherwise the adapter turns the request headers
			// into a slot count.
			long slotsToAcquire = GetSlotsToAcquireFromHttpRequest(request);

			if (slotsToAcquire > _synchronizer.Limit)
			{
				_synchronizer.SetLimit(slotsToAcquire);
			}

			using (await _synchronizer.AcquireAsync(slotsToAcquire, cancellationToken).ConfigureAwait(false))
			{
				return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
			}
		}

		private long GetSlotsToAcquireFromHttpRequest(HttpRequestMessage request)
		{
			if (request.Headers == null)
			{
				return 1;
			}

			return _httpRequestRangeAdapter.Adapt(request.Headers);
		}
	}
}
