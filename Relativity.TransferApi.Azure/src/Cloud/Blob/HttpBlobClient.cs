/*
 * A CloudBlobClient that sends its requests through the given delegating handler and takes handler
 * setup and default options from the configurator.
 */
using System;
using System.Net.Http;
using Microsoft.Azure.Storage.Auth;
using Microsoft.Azure.Storage.Blob;
using Relativity.TransferApi.Azure.Interfaces.Cloud;

namespace Relativity.TransferApi.Azure.Cloud.Blob
{
	internal class HttpBlobClient : CloudBlobClient
	{
		public HttpBlobClient(Uri baseUri, StorageCredentials credentials, DelegatingHandler delegatingHandler,
			IHttpClientConfigurator<BlobRequestOptions> clientConfigurator)
			: base(baseUri, credentials, delegatingHandler)
		{
			// The handler is already passed to the base constructor before Configure runs. With
			// BlobHttpClientConfigurator, Options gives each client its own new options object.
			clientConfigurator.Configure(delegatingHandler);
			DefaultRequestOptions = clientConfigurator.Options;
		}
	}
}
