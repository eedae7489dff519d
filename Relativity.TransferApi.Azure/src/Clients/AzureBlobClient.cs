using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Interfaces.Clients;
using Relativity.TransferApi.Azure.Transfers.Blob;
using Relativity.TransferApi.Azure.Transfers.DataLake;
using Relativity.TransferApi.Azure.Validators;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Validators;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Telemetry;
using Serilog;

namespace Relativity.TransferApi.Azure.Clients
{
    /// <summary>
    /// Azure client class for invoking transfers
    /// </summary>
    [Obsolete("Use DataLakeClient instead.")]
    public sealed class AzureBlobClient : ITransferClient
    {
        /// <summary>
        /// Every transfer is delegated to this facade, so behaviour past argument and option checks
        /// belongs to it, not to this client.
        /// </summary>
        private readonly ITransferFacade _transferFacade;       
        private readonly ITransferOptionsValidator _transferOptionsValidator;

        /// <summary>
        /// Despite the client's name, the facade built here is the Data Lake one; options are
        /// checked by the Azure validator for the current platform.
        /// </summary>
        internal AzureBlobClient(AzureClientConfiguration azureClientConfiguration, ILogger logger)
            : this(new DataLakeTransferFacade(azureClientConfiguration), new AzureTransferOptionsValidator(CrossPlatform.Instance, logger))
        {
        }

        /// <summary>
        /// Takes both collaborators directly, so a facade and validator can be supplied in place of
        /// the defaults; neither is checked for null here.
        /// </summary>
        internal AzureBlobClient(ITransferFacade transferFacade, ITransferOptionsValidator transferOptionsValidator)
        {
            _transferFacade = transferFacade;
            _transferOptionsValidator = transferOptionsValidator;
        }

        #region Uploads

        /// <summary>
        /// Uploads the specified directory and child content to the given destination.
        /// </summary>
        /// <param name="correlationId">The correlation identifier of the transfer.</param>
        /// <param name="source">The local directory instance to upload.</param>
        /// <param name="destination">The remote azure directory url used as the destination.</param>
        /// <param name="cancellationToken">The cancellation token to cancel operation.</param>
        /// <returns>The status of the transfer with correlation id. The status will either return a success result or an error if any of the transfers failed.</returns>
        public async Task<TransferResult> UploadDirectoryAsync(Guid correlationId, IDirectory source, IDirectory destination, CancellationToken cancellationToken)
        {
            // Directory transfers default to the directory options, file transfers to the file
            // options; mixing them up changes what the defaults allow.
            TransferOptions transferOptions = DataLakeTransferOptions.CreateDirectoryDefault();
            return await UploadDirectoryAsync(correlationId, source, destination, transferOptions, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Uploads the specified directory and child content to the given destination.
        /// </summary>
        /// <param name="correlationId">The correlation identifier of the transfer.</param>
        /// <param name="source">The local directory instance to upload.</param>
        /// <param name="destination">The remote azure directory url used as the destination.</param>
        /// <param name="transferOptions">The transfer and filter options to be used for this transfer operation.</param>
        /// <param name="cancellationToken">The cancellation token to cancel operation.</param>
        /// <returns>The status of the transfer with correlation id. The status will either return a success result or an error if any of the transfers failed.</returns>
        public async Task<TransferResult> UploadDirectoryAsync(Guid correlationId, IDirectory source, IDirectory destination, TransferOptions transferOptions,
            CancellationToken cancellationToken)
        {
            // Null checks run first so a missing argument is reported by name before the options
            // validator touches transferOptions.
            ValidateNotNull((source, nameof(source)), (destination, nameof(destination)), (transferOptions, nameof(transferOptions)));
            // Options are checked against the upload direction, so options valid only for download
            // are rejected here.
            _transferOptionsValidator.Validate(transferOptions, TransferDirection.Upload);
            // Directory shape is checked only after the options, so an invalid options object is
            // reported ahead of a bad source.
            ValidateDirectoryUpload(source);
            return await _transferFacade.UploadDirectoryAsync(correlationId, source, destination, transferOptions, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Uploads the specified file to the given destination.
        /// </summary>
        /// <param name="correlationId">The correlation identifier of the transfer.</param>
        /// <param name="source">The local file instance to upload.</param>
        /// <param name="destination">The remote azure file instance used as the destination.</param>
        /// <param name="cancellationToken">The cancellation token to cancel operation.</param>
        /// <returns>The status of the transfer with correlation id. The status will either return a success result or an error if any of the transfers failed.</returns>
        public async Task<TransferResult> UploadFileAsync(Guid correlationId, IFile source, IFile destination, CancellationToken cancellationToken)
        {
            // Single-file transfers use the file defaults rather than the directory defaults.
            TransferOptions transferOptions = DataLakeTransferOptions.CreateFileDefault();
            return await UploadFileAsync(correlationId, source, destination, transferOptions, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Uploads the specified file to the given destination.
        /// </summary>
        /// <param name="correlationId">The correlation identifier of the transfer.</param>
        /// <param name="source">The local file instance to upload.</param>
        /// <param name="destination">The remote azure file instance used as the destination.</param>
        /// <param name="transferOptions">The transfer and filter options to be used for this transfer operation.</param>
        /// <param name="cancellationToken">The cancellation token to cancel operation.</param>
        /// <returns>The status of the transfer with correlation id. The status will either return a success result or an error if any of the transfers failed.</returns>
        public async Task<TransferResult> UploadFileAsync(Guid correlationId, IFile source, IFile destination, TransferOptions transferOptions, CancellationToken cancellationToken)
        {
            // Same order as the directory upload: nulls, then options, then the source, then the
            // facade call.
            ValidateNotNull((source, nameof(source)), (destination, nameof(destination)), (transferOptions, nameof(transferOptions)));
            _transferOptionsValidator.Validate(transferOptions, TransferDirection.Upload);
            // Only the source is checked for being a file; the destination file is passed on as
            // given.
            ValidateFileUpload(source);
            return await _transferFacade.UploadFileAsync(correlationId, source, destination, transferOptions, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Uploads the specified files to the given destination.
        /// </summary>
        /// <param name="correlationId">The correlation identifier of the transfer.</param>
        /// <param name="source">The local file instance to upload.</param>
        /// <param name="destination">The remote directory instance for where the destination prefix points.</param>
        /// <param name="cancellationToken">The cancellation token to cancel operation.</param>
        /// <returns>The status of the transfer with correlation id. The status will either return a success result or an error if any of the transfers failed.</returns>
        public async Task<TransferResult> UploadFilesAsync(Guid correlationId, IEnumerable<IFile> source, IDirectory destination, CancellationToken cancellationToken)
        {
            // A list of files uses the file defaults, which must keep the default exclusion policy
            // or the later check throws.
            TransferOptions transferOptions = DataLakeTransferOptions.CreateFileDefault();
            return await UploadFilesAsync(correlationId, source, destination, transferOptions, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Uploads the specified files to the given destination.
        /// </summary>
        /// <param name="correlationId">The correlation identifier of the transfer.</param>
        /// <param name="source">The local file instance to upload.</param>
        /// <param name="destination">The remote directory instance for where the destination prefix points.</param>
        /// <param name="transferOptions">The transfer and filter options to be used for this transfer operation.</param>
        /// <param name="cancellationToken">The cancellation token to cancel operation.</param>
        /// <returns>The status of the transfer with correlation id. The status will either return a success result or an error if any of the transfers failed.</returns>
        public async Task<TransferResult> UploadFilesAsync(Guid correlationId, IEnumerable<IFile> source, IDirectory destination, TransferOptions transferOptions,
            CancellationToken cancellationToken)
        {
            // A null sequence is rejected here, but an empty sequence passes these checks and is
            // handed to the facade.
            ValidateNotNull((source, nameof(source)), (destination, nameof(destination)), (transferOptions, nameof(transferOptions)));
            _transferOptionsValidator.Validate(transferOptions, TransferDirection.Upload);
            // This step needs non-null options, which is why the null check above must stay first.
            ValidateFilesUpload(source, transferOptions);
            return await _transferFacade.UploadFilesAsync(correlationId, source, destination, transferOptions, cancellationToken).ConfigureAwait(false);
        }

        #endregion

        #region Downloads

        /// <summary>
        /// Downloads the specified directory and child content to the given destination.
        /// </summary>
        /// <param name="correlationId">The correlation identifier of the transfer.</param>
        /// <param name="source">The remote azure directory instance to download.</param>
        /// <param name="destination">The local directory instance used as the destination.</param>
        /// <param name="cancellationToken">The cancellation token to cancel operation.</param>
        /// <returns>The status of the transfer with correlation id.The status will either return a success result or an error if any of the transfers failed.</returns>
        public async Task<TransferResult> DownloadDirectoryAsync(Guid correlationId, IDirectory source, IDirectory destination, CancellationToken cancellationToken)
        {
            TransferOptions transferOptions = DataLakeTransferOptions.CreateDirectoryDefault();
            return await DownloadDirectoryAsync(correlationId, source, destination, transferOptions, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Downloads the specified directory and child content to the given destination.
        /// </summary>
        /// <param name="correlationId">The correlation identifier of the transfer.</param><param name="source">The remote azure directory instance to download.</param>
        /// <param name="destination">The local directory instance used as the destination.</param>
        /// <param name="transferOptions">The transfer and filter options to be used for this transfer operation.</param>
        /// <param name="cancellationToken">The cancellation token to cancel operation.</param>
        /// <returns>The status of the transfer with correlation id.The status will either return a success result or an error if any of the transfers failed.</returns>
        public async Task<TransferResult> DownloadDirectoryAsync(Guid correlationId, IDirectory source, IDirectory destination, TransferOptions transferOptions,
            CancellationToken cancellationToken)
        {
            // Downloads check the options for the download direction but do no shape check on the
            // source or destination.
            ValidateNotNull((source, nameof(source)), (destination, nameof(destination)), (transferOptions, nameof(transferOptions)));
            _transferOptionsValidator.Validate(transferOptions, TransferDirection.Download);
            return await _transferFacade.DownloadDirectoryAsync(correlationId, source, destination, transferOptions, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Upload items to given path.
        /// </summary>
        /// <param name="correlationId">The correlation identifier of the transfer.</param><param name="transferItems">Items to upload</param>
        /// <param name="destinationRoot">Directory where items are to be uploaded</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The status of the transfer.</returns>
        public async Task<TransferResult> UploadItemsAsync(Guid correlationId, IAsyncEnumerable<TransferItem> transferItems, IDirectory destinationRoot,
            CancellationToken cancellationToken)
        {
            // Items are uploaded with directory defaults even though they are streamed
            // individually.
            TransferOptions transferOptions = DataLakeTransferOptions.CreateDirectoryDefault();
            return await UploadItemsAsync(correlationId, transferItems, destinationRoot, transferOptions, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Upload items to given path.
        /// </summary>
        /// <param name="correlationId">The correlation identifier of the transfer.</param><param name="transferItems">Items to upload</param>
        /// <param name="destinationRoot">Directory where items are to be uploaded</param>
        /// <param name="transferOptions">The transfer options to be used for this transfer operation.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The status of the transfer.</returns>
        public async Task<TransferResult> UploadItemsAsync(Guid correlationId, IAsyncEnumerable<TransferItem> transferItems, IDirectory destinationRoot,
            TransferOptions transferOptions, CancellationToken cancellationToken)
        {
            // The item stream is only null-checked; it is not enumerated here, so bad items
            // surface inside the facade.
            ValidateNotNull((transferItems, nameof(transferItems)), (destinationRoot, nameof(destinationRoot)), (transferOptions, nameof(transferOptions)));
            _transferOptionsValidator.Validate(transferOptions, TransferDirection.Upload);
            return await _transferFacade.UploadItemsAsync(correlationId, transferItems, destinationRoot, transferOptions, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Downloads the specified file to the given destination.
        /// </summary>
        /// <param name="correlationId">The correlation identifier of the transfer.</param>
        /// <param name="source">The remote azure file instance to download.</param>
        /// <param name="destination">The local file instance used as the destination.</param>
        /// <param name="cancellationToken">The cancellation token to cancel operation.</param>
        /// <returns>The status of the transfer with correlation id. The status will either return a success result or an error if any of the transfers failed.</returns>
        public async Task<TransferResult> DownloadFileAsync(Guid correlationId, IFile source, IFile destination, CancellationToken cancellationToken)
        {
            TransferOptions transferOptions = DataLakeTransferOptions.CreateFileDefault();
            return await DownloadFileAsync(correlationId, source, destination, transferOptions, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Downloads the specified file to the given destination.
        /// </summary>
        /// <param name="correlationId">The correlation identifier of the transfer.</param>
        /// <param name="source">The remote azure file instance to download.</param>
        /// <param name="destination">The local file instance used as the destination.</param>
        /// <param name="transferOptions">The transfer and filter options to be used for this transfer operation.</param>
        /// <param name="cancellationToken">The cancellation token to cancel operation.</param>
        /// <returns>The status of the transfer with correlation id. The status will either return a success result or an error if any of the transfers failed.</returns>
        public async Task<TransferResult> DownloadFileAsync(Guid correlationId, IFile source, IFile destination, TransferOptions transferOptions,
            CancellationToken cancellationToken)
        {
            ValidateNotNull((source, nameof(source)), (destination, nameof(destination)), (transferOptions, nameof(transferOptions)));
            _transferOptionsValidator.Validate(transferOptions, TransferDirection.Download);
            return await _transferFacade.DownloadFileAsync(correlationId, source, destination, transferOptions, cancellationToken).ConfigureAwait(false);
        }

        #endregion

        #region Private Helpers

        /// <summary>
        /// Rejects a source that is not a directory, using the parameter name in the error.
        /// </summary>
        private static void ValidateDirectoryUpload(IDirectory source)
        {
            Core.Assertions.RequireDirectory(source, nameof(source));
        }

        private static void ValidateFileUpload(IFile source)
        {
            Core.Assertions.RequireFile(source, nameof(source));
        }

        /// <summary>
        /// Checks in argument order and stops at the first null, so the earliest missing argument
        /// is the one reported.
        /// </summary>
        private static void ValidateNotNull(params (object Object, string Name)[] tuples)
        {
            foreach ((object value, string name) in tuples)
            {
                Core.Assertions.RequireNonNull(value, name);
            }
        }

        /// <summary>
        /// All files must share one parent, and a custom exclusion policy throws
        /// NotSupportedException; both checks run before any transfer starts.
        /// </summary>
        private static void ValidateFilesUpload(IEnumerable<IFile> source, TransferOptions transferOptions)
        {
            Core.Assertions.RequireAllFromSameParent(source);

            // The parent check runs first, so files from mixed folders fail on that even when the
            // policy is also custom.
            if (!transferOptions.IsDefaultExclusionPolicy)
            {
                throw new NotSupportedException(Properties.Resources.CustomExclusionPolicyNotSupported);
            }
        }

        #endregion
    }
}
