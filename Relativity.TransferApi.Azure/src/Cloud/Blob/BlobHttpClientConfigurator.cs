/*
 * Supplies the blob request options that clients take as defaults. The timeouts come from
 * TransferOptions, and the retry policy is the one adapted by the base class.
 */
using Microsoft.Azure.Storage.Blob;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Interfaces;
using Serilog;
using Microsoft.Azure.Storage.RetryPolicies;

namespace Relativity.TransferApi.Azure.Cloud.Blob
{
	internal class BlobHttpClientConfigurator : HttpClientConfiguratorBase<BlobRequestOptions>
	{
		public BlobHttpClientConfigurator(TransferOptions configuration, IAuthenticationService authenticationService,
			IRetryPolicy retryPolicy, ILogger logger)
			: base(configuration, authenticationService, retryPolicy, logger)
		{
		}

		/// <summary>
		/// The expression body builds new options on every read. StoreBlobContentMD5 makes the
		/// storage library compute and store an MD5 hash for uploaded blobs.
		/// </summary>
		public override BlobRequestOptions Options => new BlobRequestOptions
		{
			MaximumExecutionTime = Configuration.MaximumExecutionTime,
			RetryPolicy = AdaptedRetryPolicy,
			ServerTimeout = Configuration.ServerTimeout,
			NetworkTimeout = Configuration.NetworkTimeout,
			StoreBlobContentMD5 = true
		};
	}
}
