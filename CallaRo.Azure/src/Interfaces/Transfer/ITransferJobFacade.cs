/*
 * Declares the high-level entry points for running transfer jobs: uploads of a directory or a
 * file, downloads into a directory, and an upload of a streamed item list. Every operation takes
 * the caller's job id, kind-specific options, a progress handler and a cancellation token, and
 * completes with a TransferJobResult.
 */
using CallaRo.Interfaces.Options;
using CallaRo.Interfaces.Paths;
using CallaRo.Interfaces.ProgressReporting;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CallaRo.Azure.Interfaces.Transfer
{
    /// <summary>
    /// Represents a high-level interface for executing Azure transfer operations.
    /// </summary>
    internal interface ITransferJobFacade
    {
        Task<TransferJobResult> UploadDirectoryAsync(
            Guid transferJobId,
            DirectoryPath source,
            UploadDirectoryOptions options,
            ITransferProgressHandler progressHandler,
            CancellationToken cancellationToken);

        Task<TransferJobResult> UploadFileAsync(
            Guid transferJobId,
            FilePath source,
            UploadFileOptions options,
            ITransferProgressHandler progressHandler,
            CancellationToken cancellationToken);

        Task<TransferJobResult> DownloadDirectoryAsync(
            Guid transferJobId,
            DirectoryPath destination,
            DownloadDirectoryOptions options,
            ITransferProgressHandler progressHandler,
            CancellationToken cancellationToken);
        
        /// <summary>
        /// Like the directory download, the destination here is a DirectoryPath, not a FilePath.
        /// </summary>
        Task<TransferJobResult> DownloadFileAsync(
            Guid transferJobId,
            DirectoryPath destination,
            DownloadFileOptions options,
            ITransferProgressHandler progressHandler,
            CancellationToken cancellationToken);
        
        /// <summary>
        /// Items are supplied as an IAsyncEnumerable, so the source list need not be fully built
        /// before the call.
        /// </summary>
        Task<TransferJobResult> UploadItemsAsync(
            Guid transferJobId,
            IAsyncEnumerable<TransferEntity> sources,
            UploadListOfItemsOptions options,
            ITransferProgressHandler progressHandler,
            CancellationToken cancellationToken);
    }
}
