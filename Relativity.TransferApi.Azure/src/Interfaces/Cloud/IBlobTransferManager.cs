/*
 * Runs Azure Data Movement blob transfers from prepared inputs, one method per transfer kind. Each
 * method takes the CloudTransferInput built by the blob transfer adapter, a Data Movement
 * TransferContext and a cancellation token. Directory and item transfers return a TransferStatus,
 * and single-file transfers do not.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Storage.Blob;
using Microsoft.Azure.Storage.DataMovement;
using Microsoft.Azure.Storage.DataMovement.Dto;
using Relativity.TransferApi.Azure.Cloud.Adapters.Dto;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud
{
    internal interface IBlobTransferManager
    {
        Task<TransferStatus> UploadDirectoryAsync(
            CloudTransferInput<string, CloudBlobDirectory, UploadDirectoryOptions> input, 
            TransferContext context, 
            CancellationToken cancellationToken
        );

        /// <summary>
        /// This returns a plain Task with no TransferStatus, so any per-file outcome has to come
        /// through the TransferContext or from the task faulting.
        /// </summary>
        Task UploadFileAsync(
            CloudTransferInput<string, CloudBlob, UploadOptions> input,
            TransferContext context,
            CancellationToken cancellationToken
        );

        Task<TransferStatus> DownloadDirectoryAsync(
            CloudTransferInput<CloudBlobDirectory, string, DownloadDirectoryOptions> input,
            TransferContext context,
            CancellationToken cancellationToken
        );

        Task DownloadFileAsync(
            CloudTransferInput<CloudBlob, string, DownloadOptions> input,
            TransferContext context,
            CancellationToken cancellationToken
        );

        /// <summary>
        /// This uses the same directory destination and directory options as a directory upload,
        /// but its source is an explicit item list instead of a path string.
        /// </summary>
        Task<TransferStatus> UploadItemsAsync(
            CloudTransferInput<IEnumerable<TransferItem>, CloudBlobDirectory, UploadDirectoryOptions> input,
            TransferContext context, 
            CancellationToken cancellationToken
        );
    }
}
