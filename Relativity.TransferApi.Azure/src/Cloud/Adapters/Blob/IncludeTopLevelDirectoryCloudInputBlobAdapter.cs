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
using Relativity.TransferApi.Core.Utility;

namespace Relativity.TransferApi.Azure.Cloud.Adapters.Blob
{
	/// <summary>
	/// Used to convert local INode into Cloud INode.
	///
	/// First we adapt any Relativity specific local filepaths (UNC or long filepaths).
	/// Then we replicate the structure of the local into the Azure structure but we also append the shared drive name into the front of the Azure path
	/// </summary>
	internal class IncludeTopLevelDirectoryCloudInputBlobAdapter : ICloudInputBlobAdapter
	{
		private readonly ILocalAdapter _localAdapter;
		private readonly IBlobReferenceAdapter _blobReferenceAdapter;

		public IncludeTopLevelDirectoryCloudInputBlobAdapter(ILocalAdapter localAdapter, IBlobReferenceAdapter blobReferenceAdapter)
		{
			_localAdapter = localAdapter;
			_blobReferenceAdapter = blobReferenceAdapter;
		}

		public async Task<CloudInput<string, CloudBlobDirectory>> AdaptForDirectoryUploadAsync(INode source, INode destination, CancellationToken cancellationToken)
		{
			string adaptedSource = _localAdapter.Adapt(source);
			// A drive has no folder of its own to keep, so the destination is used as given; any
			// other source gets its name appended as a child of the destination.
			CloudBlobDirectory adaptedDestination = source.IsDrive()
				? await _blobReferenceAdapter.AdaptAsync((IDirectory)destination, cancellationToken).ConfigureAwait(false)
				: await AdaptDestinationForDirectoryUploadAsync(source, destination, cancellationToken).ConfigureAwait(false);

			return new CloudInput<string, CloudBlobDirectory>(adaptedSource, adaptedDestination);
		}

		public async Task<CloudInput<string, CloudBlob>> AdaptForFileUploadAsync(INode source, INode destination, CancellationToken cancellationToken)
		{
			string adaptedSource = _localAdapter.Adapt(source);
			CloudBlob adaptedDestination = await AdaptDestinationForFileUploadAsync(destination, cancellationToken).ConfigureAwait(false);

			return new CloudInput<string, CloudBlob>(adaptedSource, adaptedDestination);
		}

		public async Task<CloudInput<CloudBlobDirectory, string>> AdaptForDirectoryDownloadAsync(INode source, INode destination, CancellationToken cancellationToken)
		{
			CloudBlobDirectory adaptedSource = await _blobReferenceAdapter.AdaptAsync((IDirectory)source, cancellationToken).ConfigureAwait(false);
			// As with upload, a drive source downloads straight into the destination, while a
			// folder source downloads into destination plus the folder name.
			return source.IsDrive()
				? new CloudInput<CloudBlobDirectory, string>(adaptedSource, _localAdapter.Adapt(destination))
				: new CloudInput<CloudBlobDirectory, string>(adaptedSource, AdaptDestinationForDirectoryDownload(source, destination));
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
			// Item sources are adapted lazily as the transfer enumerates them; the destinations
			// are passed through unchanged, relative to the root blob directory.
			var transferItems = items.Select(AdaptTransferItem).ToEnumerable();
			var adaptedDestination = await _blobReferenceAdapter.AdaptAsync(rootDestination, cancellationToken).ConfigureAwait(false);

			return new CloudInput<IEnumerable<TransferItem>, CloudBlobDirectory>(transferItems, adaptedDestination);
        }

        private TransferItem AdaptTransferItem(Relativity.TransferApi.Interfaces.Dto.TransferItem input)
        {
            return new TransferItem(_localAdapter.Adapt(input.Source), input.Destination);
        }

		private Task<CloudBlobDirectory> AdaptDestinationForDirectoryUploadAsync(INode source, INode destination, CancellationToken cancellationToken)
		{
			DirectoryNode destinationWithReservedContent = WrapDestinationContent(source, destination);
			return _blobReferenceAdapter.AdaptAsync(destinationWithReservedContent, cancellationToken);
		}

		private Task<CloudBlob> AdaptDestinationForFileUploadAsync(INode destination, CancellationToken cancellationToken)
		{
			return _blobReferenceAdapter.AdaptAsync((IFile)destination, cancellationToken);
		}

		private string AdaptDestinationForDirectoryDownload(INode source, INode destination)
		{
			DirectoryNode destinationWithReservedContent = WrapDestinationContent(source, destination);
			return _localAdapter.Adapt(destinationWithReservedContent);
		}

		/// <summary>
		/// Non-windows clients, when given a destination and a source directory.
		/// Will copy all content from Cloud to <filepath>, including the top level directory.
		/// This is different from Norbenor which excludes the top level directory.
		///
		/// i.e. C:\Everythingshare\root   -->   /mytransfer/PublishedTempStorage/<UID>/<UID>/
		/// will become
		/// mytransfer/PublishedTempStorage/<UID>/<UID>/root --> /bin/mytransfer/PublishedTempStorage/<UID>/<UID>/root
		///
		/// To remove the copied top level folder we must appent a dummy node off the tail.
		///
		/// mytransfer/PublishedTempStorage/<UID>/<UID>/  -->  /
		/// mytransfer/PublishedTempStorage/<UID>/<UID>/root		-->	  /root
		/// mytransfer/PublishedTempStorage/<UID>/<UID>/root/2.tmp	--->  /root/2.tmp
		/// </summary>
		private static DirectoryNode WrapDestinationContent(INode source, INode destination)
		{
			// The wrapper node is named after the source and parented on the destination. For
			// source root and destination X/Y, the result is X/Y/root. Its timestamp is only the
			// current local time.
			return new DirectoryNode(source.Name, destination, TapiTimeProvider.Instance.LocalNow);
		}
	}
}
