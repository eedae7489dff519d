/*
 * Builds Data Movement inputs from a transfer request for each kind of blob transfer. Each result
 * bundles a source, a destination and the matching Data Movement options type. Uploads take a
 * string as the source and a blob or blob directory as the destination. Downloads reverse that
 * order.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Storage.Blob;
using Microsoft.Azure.Storage.DataMovement;
using Microsoft.Azure.Storage.DataMovement.Dto;
using Relativity.TransferApi.Azure.Cloud.Adapters.Dto;
using Relativity.TransferApi.Core.Transfers;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.Blob
{
    internal interface IBlobTransferAdapter
    {
        Task<CloudTransferInput<string, CloudBlobDirectory, UploadDirectoryOptions>> AdaptUploadDirectoryInputAsync(
            TransferRequest transferRequest, 
            CancellationToken cancellationToken
        );

        Task<CloudTransferInput<string, CloudBlob, UploadOptions>> AdaptUploadFileInputAsync(
            TransferRequest transferRequest, 
            CancellationToken cancellationToken
        );

        /// <summary>
        /// The items variant takes a TransferItemsRequest rather than a TransferRequest, and its
        /// source is an enumerable of Data Movement TransferItems bound for one blob directory.
        /// </summary>
        Task<CloudTransferInput<IEnumerable<TransferItem>, CloudBlobDirectory, UploadDirectoryOptions>>
            AdaptUploadItemsInputAsync(
                TransferItemsRequest transferRequest,
                CancellationToken cancellationToken
            );

        Task<CloudTransferInput<CloudBlobDirectory, string, DownloadDirectoryOptions>>
            AdaptDownloadDirectoryInputAsync(
                TransferRequest transferRequest,
                CancellationToken cancellationToken
            );

        /// <summary>
        /// The single-file download pairs one CloudBlob source with a string destination and uses
        /// DownloadOptions rather than the directory options.
        /// </summary>
        Task<CloudTransferInput<CloudBlob, string, DownloadOptions>> AdaptDownloadFileInputAsync(
            TransferRequest request,
            CancellationToken cancellationToken
        );
    }
}
