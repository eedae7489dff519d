/*
 * Creates a blob client for a base URI in three steps. It first awaits credentials from the
 * configurator, then takes an HTTP handler pipeline from the provider. It hands both to
 * HttpBlobClient, which applies the configurator's handler setup and default request options.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Storage.Blob;
using Relativity.TransferApi.Azure.Authentication;
using Relativity.TransferApi.Azure.Extensions.Cloud;
using Relativity.TransferApi.Azure.Interfaces.Cloud;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Blob;
using Relativity.TransferApi.Azure.Interfaces.Cloud.HttpHandlers;

namespace Relativity.TransferApi.Azure.Cloud.Blob
{
	internal class CloudBlobClientFactory : ICloudBlobClientFactory
	{
		private readonly IHttpPipelineProvider _httpPipelineProvider;
		private readonly IHttpClientConfigurator<BlobRequestOptions> _clientConfigurator;

		public CloudBlobClientFactory(IHttpClientConfigurator<BlobRequestOptions> clientConfigurator,
			IHttpPipelineProvider httpPipelineProvider)
		{
			_httpPipelineProvider = httpPipelineProvider;
			_clientConfigurator = clientConfigurator;
		}

		/// <summary>
		/// The cancellation token only governs the credential fetch. ConfigureAwait(false) lets the
		/// rest run without returning to the caller's context.
		/// </summary>
		public async Task<CloudBlobClient> CreateAsync(Uri baseUri, CancellationToken cancellationToken)
		{
			TapiStorageCredentials tapiCredentials = await _clientConfigurator
				.GetCredentialsAsync(cancellationToken).ConfigureAwait(false);
			DelegatingHandler httpPipeline = _httpPipelineProvider.GetHttpPipeline();

			// Only the StorageCredentials inside the wrapper reach the client; the wrapper itself
			// is not kept.
			return new HttpBlobClient(baseUri, tapiCredentials.StorageCredentials, httpPipeline, _clientConfigurator);
		}
	}
}
