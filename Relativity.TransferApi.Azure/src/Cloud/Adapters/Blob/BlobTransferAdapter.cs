/*
 * Prepares inputs for the Azure data movement library. Each method turns the request configuration
 * into the matching upload or download options. It hands the source and destination nodes to the
 * input blob adapter and pairs the result with the options in a CloudTransferInput. Single-source
 * operations read only the first source node. Item uploads pass the item list through an
 * exception-wrapping enumeration and require a directory destination.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Storage.Blob;
using Microsoft.Azure.Storage.DataMovement;
using Microsoft.Azure.Storage.DataMovement.Dto;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Cloud.Adapters.Dto;
using Relativity.TransferApi.Azure.Enumeration;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.Blob;
using Relativity.TransferApi.Core.Transfers;
using Serilog;

namespace Relativity.TransferApi.Azure.Cloud.Adapters.Blob
{
    internal sealed class BlobTransferAdapter : IBlobTransferAdapter
	{
		/// <summary>
		/// Converts request configuration into the data movement option objects for each operation.
		/// </summary>
		private readonly ITransferConfigurationAdapter _transferConfigurationAdapter;
		/// <summary>
		/// Does the node-to-path and node-to-blob conversion; its variant decides whether the
		/// source's top-level directory appears at the destination.
		/// </summary>
		private readonly ICloudInputBlobAdapter _cloudInputAdapter;
		private readonly ILogger _logger;

		public BlobTransferAdapter(ICloudInputBlobAdapter cloudInputAdapter, ITransferConfigurationAdapter transferConfigurationAdapter, ILogger logger)
		{
			_cloudInputAdapter = cloudInputAdapter;
			_transferConfigurationAdapter = transferConfigurationAdapter;
			_logger = logger;
		}

		public async Task<CloudTransferInput<string, CloudBlobDirectory, UploadDirectoryOptions>> AdaptUploadDirectoryInputAsync(
			TransferRequest transferRequest, CancellationToken cancellationToken)
		{
			UploadDirectoryOptions options = _transferConfigurationAdapter.AdaptForDirectoryUpload(transferRequest.Configuration);

			// First() throws InvalidOperationException when Source is empty; later entries are not
			// read here.
			return CreateResult(
				await _cloudInputAdapter.AdaptForDirectoryUploadAsync(transferRequest.Source.First(), transferRequest.Destination, cancellationToken)
					.ConfigureAwait(false),
				options);
		}

		public async Task<CloudTransferInput<string, CloudBlob, UploadOptions>> AdaptUploadFileInputAsync(
			TransferRequest transferRequest, CancellationToken cancellationToken)
		{
			// File upload options are built without the request configuration, unlike the other
			// four operations.
			UploadOptions options = _transferConfigurationAdapter.AdaptForFileUpload();

			return CreateResult(
				await _cloudInputAdapter
					.AdaptForFileUploadAsync(transferRequest.Source.First(), transferRequest.Destination, cancellationToken)
					.ConfigureAwait(false),
				options);
        }

		public async Task<CloudTransferInput<IEnumerable<TransferItem>, CloudBlobDirectory, UploadDirectoryOptions>> AdaptUploadItemsInputAsync(
			TransferItemsRequest transferRequest, CancellationToken cancellationToken)
		{
			UploadDirectoryOptions options = _transferConfigurationAdapter.AdaptForDirectoryUpload(transferRequest.Configuration);

			// The destination is checked before any blob reference is built, so a file destination
			// throws ArgumentException without creating a blob client.
			if (!(transferRequest.Destination is IDirectory adaptedDestination))
			{
				throw new ArgumentException($"{nameof(transferRequest.Destination)} must be a directory: {nameof(transferRequest.Destination)}");
			}

            // The items stay an async sequence here; the shown input adapters convert them lazily,
            // so per-item failures appear while the transfer enumerates them.
            return CreateResult(
                await _cloudInputAdapter
                .AdaptForItemsUploadAsync(EnumerationExceptionWrapper.Wrap(transferRequest.ListOfItems, _logger), adaptedDestination, cancellationToken)
                .ConfigureAwait(false),
				options);
        }

		/// <summary>
		/// The type order is reversed for downloads: the blob directory is the source and a local
		/// path string the destination.
		/// </summary>
		public async Task<CloudTransferInput<CloudBlobDirectory, string, DownloadDirectoryOptions>> AdaptDownloadDirectoryInputAsync(
			TransferRequest transferRequest, CancellationToken cancellationToken)
		{
			DownloadDirectoryOptions options = _transferConfigurationAdapter.AdaptForDirectoryDownload(transferRequest.Configuration);

			return CreateResult(
				await _cloudInputAdapter
					.AdaptForDirectoryDownloadAsync(transferRequest.Source.First(), transferRequest.Destination, cancellationToken)
					.ConfigureAwait(false),
				options);
		}

		public async Task<CloudTransferInput<CloudBlob, string, DownloadOptions>> AdaptDownloadFileInputAsync(
			TransferRequest transferRequest, CancellationToken cancellationToken)
		{
			// Single-file download options depend on the configuration, while single-file upload
			// options do not.
			DownloadOptions options = _transferConfigurationAdapter.AdaptForFileDownload(transferRequest.Configuration);

			return CreateResult(
				await _cloudInputAdapter
					.AdaptForFileDownloadAsync(transferRequest.Source.First(), transferRequest.Destination, cancellationToken)
					.ConfigureAwait(false),
				options);
		}

		/// <summary>
		/// Shared builder for every public method; the type arguments are inferred from the adapted
		/// input and options.
		/// </summary>
		private static CloudTransferInput<TSource, TDestination, TOptions> CreateResult<TSource, TDestination, TOptions>(
			CloudInput<TSource, TDestination> cloudInput,
			TOptions options)
		{
			return new CloudTransferInput<TSource, TDestination, TOptions>(cloudInput, options);
		}
	}
}
