/*
 * Turns transfer nodes into Azure blob references. The container comes from the node context's
 * fileshare path and name. The node's path segments are then walked down from the container's root
 * virtual directory to reach its parent. The node's own name completes a directory or block-blob
 * reference. Creating the blob client is the only awaited step.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Storage.Blob;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.Blob;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Blob;
using Relativity.TransferApi.Core.Nodes;

namespace Relativity.TransferApi.Azure.Cloud.Adapters.Blob
{
	/// <summary>
	/// Factory class to get Cloud Blob entities from TAPI nodes
	/// </summary>
	internal class BlobReferenceAdapter : IBlobReferenceAdapter
	{
		private readonly ICloudBlobClientFactory _cloudBlobClientFactory;

		public BlobReferenceAdapter(ICloudBlobClientFactory cloudBlobClientFactory)
		{
			_cloudBlobClientFactory = cloudBlobClientFactory;
		}

		public async Task<CloudBlobDirectory> AdaptAsync(IDirectory destination, CancellationToken cancellationToken)
		{
			return await GetCloudDirectoryAsync(destination, cancellationToken).ConfigureAwait(false);
		}

		public async Task<CloudBlob> AdaptAsync(IFile destination, CancellationToken cancellationToken)
		{
			return await GetCloudFileAsync(destination, cancellationToken).ConfigureAwait(false);
		}
		
		private async Task<CloudBlobDirectory> GetCloudDirectoryAsync(INode destination, CancellationToken cancellationToken)
		{
			CloudBlobDirectory parentDirectory = await GetReferenceToParentAsync(destination, cancellationToken).ConfigureAwait(false);
			// A drive node resolves to the parent reference itself, so no sub-directory named
			// after the drive is added.
			return destination.IsDrive() ? parentDirectory : parentDirectory.GetDirectoryReference(destination.Name);
		}

		private async Task<CloudBlob> GetCloudFileAsync(INode destination, CancellationToken cancellationToken)
		{
			CloudBlobDirectory parentDirectory = await GetReferenceToParentAsync(destination, cancellationToken).ConfigureAwait(false);
			// Files always map to block blobs, whatever blob type already exists at that name.
			return parentDirectory.GetBlockBlobReference(destination.Name);
		}
		
		/// <summary>
		/// Get reference to parent blob directory.
		/// </summary>
		/// <param name="destination">Destination node.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <returns>Reference to the destination node's parent</returns>
		private async Task<CloudBlobDirectory> GetReferenceToParentAsync(INode destination, CancellationToken cancellationToken)
		{
			CloudBlobContainer cloudBlobContainer = await GetCloudBlobContainerAsync(destination, cancellationToken).ConfigureAwait(false);
			// An empty prefix gives the container's root virtual directory, the starting point for
			// appending segments.
			CloudBlobDirectory blobDirectory = cloudBlobContainer.GetDirectoryReference(string.Empty);
			Stack<string> segmentsStack = destination.ChopToSegments(cancellationToken);

			// With three segments the loop pops two, giving a directory two levels below the
			// container root; with one or zero segments the root directory itself is returned.
			while (segmentsStack.Count > 1) // Skipping the last element of the stack [root node name]
			{
				// Cancellation is checked once per segment, so a long path can be abandoned part
				// way.
				cancellationToken.ThrowIfCancellationRequested();

				blobDirectory = blobDirectory.GetDirectoryReference(segmentsStack.Pop());
			}

			return blobDirectory;
		}

		private async Task<CloudBlobContainer> GetCloudBlobContainerAsync(INode destination, CancellationToken cancellationToken)
		{
			INodeContext azureContext = destination.Context;
			// A client is requested on every adaptation, and FilesharePath must be an absolute URI
			// or the Uri constructor throws.
			CloudBlobClient cloudBlobClient = await _cloudBlobClientFactory.CreateAsync(new Uri(azureContext.FilesharePath), cancellationToken).ConfigureAwait(false);

			// FileshareName is the container name.
			return cloudBlobClient.GetContainerReference(azureContext.FileshareName);
		}
	}
}
