/*
 * Maps each local and cloud node pair one-to-one: local nodes become path strings through the
 * local adapter, and cloud nodes become blob or blob-directory references through the blob
 * reference adapter. No extra directory named after the source is inserted. Uploads treat the
 * destination as the cloud side, and downloads treat the source as the cloud side. Item uploads
 * adapt each item's local source and keep its destination string as given.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Storage.Blob;
using Microsoft.Azure.Storage.DataMovement.Dto;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Cloud.Adapters.Dto;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.Blob;

namespace Relativity.TransferApi.Azure.Cloud.Adapters.Blob
{
    /// <summary>
    /// Used to convert local INode into Cloud INode.
    ///
    /// First we adapt any Relativity specific local filepaths (UNC or long filepaths).
    /// Then we replicate the structure of the local into the Azure structure but we also append the shared drive name into the front of the Azure path
    /// </summary>
    internal class SkipTopLevelDirectoryCloudInputBlobAdapter : ICloudInputBlobAdapter
	{
		private readonly ILocalAdapter _localAdapter;
		private readonly IBlobReferenceAdapter _blobReferenceAdapter;

		public SkipTopLevelDirectoryCloudInputBlobAdapter(ILocalAdapter localAdapter, IBlobReferenceAdapter blobReferenceAdapter)
		{
			_localAdapter = localAdapter;
			_blobReferenceAdapter = blobReferenceAdapter;
		}

		public async Task<CloudInput<string, CloudBlobDirectory>> AdaptForDirectoryUploadAsync(INode source, INode destination, CancellationToken cancellationToken)
		{
			string adaptedSource = _localAdapter.Adapt(source);
			// The destination directory is used as is, so the source's content lands directly in
			// it; a destination that is not an IDirectory fails the cast with
			// InvalidCastException.
			CloudBlobDirectory adaptedDestination = await _blobReferenceAdapter.AdaptAsync((IDirectory)destination, cancellationToken).ConfigureAwait(false);

			return CreateCloudInput(adaptedSource, adaptedDestination);
		}

		public async Task<CloudInput<string, CloudBlob>> AdaptForFileUploadAsync(INode source, INode destination, CancellationToken cancellationToken)
		{
			string adaptedSource = _localAdapter.Adapt(source);
			// The cast requires a file node; the block-blob reference is built from its parent
			// path plus its name.
			CloudBlob adaptedDestination = await _blobReferenceAdapter.AdaptAsync((IFile)destination, cancellationToken).ConfigureAwait(false);

			return CreateCloudInput(adaptedSource, adaptedDestination);
		}

		public async Task<CloudInput<CloudBlobDirectory, string>> AdaptForDirectoryDownloadAsync(INode source, INode destination, CancellationToken cancellationToken)
		{
			// The cloud source must be a directory node, or the cast throws before any client is
			// created.
			CloudBlobDirectory adaptedSource = await _blobReferenceAdapter.AdaptAsync((IDirectory)source, cancellationToken).ConfigureAwait(false);
			// The local destination is used directly, so downloaded content fills it without a
			// folder named after the source directory.
			string adaptedDestination = _localAdapter.Adapt(destination);

			return CreateCloudInput(adaptedSource, adaptedDestination);
		}

		/// <summary>
		/// Type arguments are inferred from the two adapted values, so one helper serves all three
		/// directory and file cases that call it.
		/// </summary>
		private static CloudInput<TSource, TDestination> CreateCloudInput<TSource, TDestination>(TSource adaptedSource, TDestination adaptedDestination)
		{
			return new CloudInput<TSource, TDestination>(adaptedSource, adaptedDestination);
		}

		public async Task<CloudInput<CloudBlob, string>> AdaptForFileDownloadAsync(INode source, INode destination, CancellationToken cancellationToken)
		{
			CloudBlob adaptedSource = await _blobReferenceAdapter.AdaptAsync((IFile)source, cancellationToken).ConfigureAwait(false);
			string adaptedDestination = _localAdapter.Adapt(destination);

			return new CloudInput<CloudBlob, string>(adaptedSource, adaptedDestination);
		}

		public async Task<CloudInput<IEnumerable<TransferItem>, CloudBlobDirectory>> AdaptForItemsUploadAsync(
			IAsyncEnumerable<Relativity.TransferApi.Interfaces.Dto.TransferItem> items,
			IDirectory rootDestination,
			CancellationToken cancellationToken)
		{
			// Select and ToEnumerable are lazy, so each item's source is adapted only when the
			// consumer enumerates, and that enumeration blocks on the async source.
			var transferItems = items.Select(AdaptTransferItem).ToEnumerable();
			// The root destination reference is resolved now, before any item is read.
			var adaptedDestination = await _blobReferenceAdapter.AdaptAsync(rootDestination, cancellationToken).ConfigureAwait(false);

			return new CloudInput<IEnumerable<TransferItem>, CloudBlobDirectory>(transferItems, adaptedDestination);
        }

        private TransferItem AdaptTransferItem(Relativity.TransferApi.Interfaces.Dto.TransferItem input)
        {
            // Only the source path goes through the local adapter; the item's destination string
            // is passed on unchanged.
            return new TransferItem(_localAdapter.Adapt(input.Source), input.Destination);
        }
    }
}
