using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CallaRo.Interfaces.Options;
using CallaRo.Interfaces.Paths;
using CallaRo.Interfaces.ProgressReporting;

namespace CallaRo.Azure.Interfaces.Transfer
{
    /// <summary>
    /// Full path variant of the transfer facade: callers give both ends of each transfer, unlike
    /// the job client, which takes only one path.
    /// </summary>
    internal interface IFullPathTransferFacade
    {
        /// <summary>
        /// Asynchronously uploads a single directory to a location in Relativity fileshare.
        /// </summary>
        /// <param name="transferJobId">The transfer job unique identifier.</param>
        /// <param name="source">The directory path to transfer.</param>
        /// <param name="destination">The destination directory where directory should be uploaded.</param>
        /// <param name="options">The options to use with upload directory operation.</param>
        /// <param name="progressHandler">The progress handler that will be used to report the progress of the job.</param>
        /// <param name="cancellationToken">The CT.</param>
        /// <returns>The asynchronous operation task.</returns>
        Task<TransferJobResult> UploadDirectoryAsync(System.Guid transferJobId, DirectoryPath source, DirectoryPath destination, UploadDirectoryOptions options, ITransferProgressHandler progressHandler, CancellationToken cancellationToken);

        /// <summary>
        /// Asynchronously uploads a single file to a location in Relativity fileshare.
        /// </summary>
        /// <param name="transferJobId">The transfer job unique identifier.</param>
        /// <param name="source">The file path to transfer.</param>
        /// <param name="destination">The destination directory where file should be uploaded.</param>
        /// <param name="options">The options to use with upload file operation.</param>
        /// <param name="progressHandler">The progress handler that will be used to report the progress of the job.</param>
        /// <param name="token">The CT.</param>
        /// <returns>The asynchronous operation task.</returns>
        Task<TransferJobResult> UploadFileAsync(System.Guid transferJobId, FilePath source, DirectoryPath destination, UploadFileOptions options, ITransferProgressHandler progressHandler, CancellationToken token);

        /// <summary>
        /// Downloads a directory from a location in Relativity fileshare.
        /// </summary>
        /// <param name="transferJobId">The transfer job unique identifier.</param>
        /// <param name="source">The source directory path.</param>
        /// <param name="destination">The destination directory.</param>
        /// <param name="options">The options for download directory operation</param>
        /// <param name="progressHandler">The progress handler that will be used to report the progress of the job.</param>
        /// <param name="cancellationToken">The CT.</param>
        /// <returns>A task that represent the download directory async job.</returns>
        Task<TransferJobResult> DownloadDirectoryAsync(System.Guid transferJobId, DirectoryPath source, DirectoryPath destination, DownloadDirectoryOptions options, ITransferProgressHandler progressHandler, CancellationToken cancellationToken);

        /// <summary>
        /// Dowloads a file from a location in Relativity fileshare.
        /// </summary>
        /// <param name="transferJobId">The transfer job unique identifier.</param>
        /// <param name="source">The source file path.</param>
        /// <param name="destination">The destination directory.</param>
        /// <param name="options">The options for download file operation</param>
        /// <param name="progressHandler">The progress handler that will be used to report the progress of the job.</param>
        /// <param name="cancellationToken">The CT.</param>
        /// <returns>A task that represent the download file async job.</returns>
        Task<TransferJobResult> DownloadFileAsync(System.Guid transferJobId, FilePath source, DirectoryPath destination, DownloadFileOptions options, ITransferProgressHandler progressHandler, CancellationToken cancellationToken);

        /// <summary>
        /// Asynchronously uploads a list of files to a location in Relativity fileshare.
        /// </summary>
        /// <param name="transferJobId">The transfer job unique identifier.</param>
        /// <param name="sources">Async enumerator of transfer entities</param>
        /// <param name="destination">The destination directory</param>
        /// <param name="options">The options to use with upload list of items operation.</param>
        /// <param name="progressHandler">The progress handler that will be used to report the progress of the job.</param>
        /// <param name="token">The CT.</param>
        /// <returns>The asynchronous operation task.</returns>
        Task<TransferJobResult> UploadItemsAsync(System.Guid transferJobId, IAsyncEnumerable<TransferEntity> sources, DirectoryPath destination, UploadListOfItemsOptions options, ITransferProgressHandler progressHandler, CancellationToken token);

        /// <summary>
        /// Asynchronously copy files from cloud provider cloud provider to the targeted fileshare in Relativity.
        /// </summary>
        /// <param name="transferJobId">The transfer job unique identifier.</param>
        /// <param name="source">The source cloud location.</param>
        /// <param name="options">The options to use with cloud upload operation.</param>
        /// <param name="progressHandler">The progress handler that will be used to report the progress of the job.</param>
        /// <param name="cancellationToken">The CT.</param>
        /// <returns>The asynchronous operation task.</returns>
        Task<TransferJobResult> CloudUploadAsync(System.Guid transferJobId, CloudLocation source, DirectoryPath destination, CloudUploadOptions options, ITransferProgressHandler progressHandler, CancellationToken cancellationToken);
    }
}
