/*
 * Implements the upload-directory, upload-items and download-directory operations of a transfer
 * job client. The shorter overloads fill in default options and a NullTransferProgressHandler,
 * then call the full overload. The full overloads null-check the path or source sequence and the
 * progress handler. The directory overloads also run TransferOptionsValidator on the options. The
 * transfer itself is delegated to a TransferJobFacade created once in the constructor, so every
 * call on one client shares the same client name, authentication provider and workspace id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CallaRo.Azure.Interfaces.Transfer;
using CallaRo.Azure.Transfer;
using CallaRo.Azure.Utility;
using CallaRo.Core.Extensions;
using CallaRo.Core.ProgressReporting;
using CallaRo.Interfaces;
using CallaRo.Interfaces.Authentication;
using CallaRo.Interfaces.Options;
using CallaRo.Interfaces.Paths;
using CallaRo.Interfaces.ProgressReporting;

namespace CallaRo.Azure.Clients
{
    /// <inheritdoc cref="ITransferJobClient"/>
    internal class AzureTransferJobClient : ITransferJobClient
    {
        /// <summary>
        /// Created once per client and reused by every operation; all transfer work passes through
        /// it.
        /// </summary>
        private readonly ITransferJobFacade _transferJobFacade;

        internal AzureTransferJobClient(string clientName, IRelativityAuthenticationProvider relAuthenticationProvider, int workspaceId)
        {
            // The workspace id is passed through unchanged, so the value -1 from the staging
            // explorer builder step also reaches the facade here.
            _transferJobFacade = new TransferJobFacade(clientName, relAuthenticationProvider, workspaceId);
        }

        /// <inheritdoc cref="ITransferJobClient.UploadDirectoryAsync(Guid, DirectoryPath, CancellationToken)"/>
        public Task<TransferJobResult> UploadDirectoryAsync(Guid transferJobId, DirectoryPath source, CancellationToken cancellationToken)
        {
            // Uses default UploadDirectoryOptions and a NullTransferProgressHandler, so the full
            // overload's non-null check on the handler always passes on this path.
            return UploadDirectoryAsync(transferJobId, source, new UploadDirectoryOptions(), new NullTransferProgressHandler(), cancellationToken);
        }

        /// <inheritdoc cref="ITransferJobClient.UploadDirectoryAsync(Guid, DirectoryPath, UploadDirectoryOptions, CancellationToken)"/>
        public Task<TransferJobResult> UploadDirectoryAsync(Guid transferJobId, DirectoryPath source, UploadDirectoryOptions options, CancellationToken cancellationToken)
        {
            return UploadDirectoryAsync(transferJobId, source, options, new NullTransferProgressHandler(), cancellationToken);
        }

        /// <inheritdoc cref="ITransferJobClient.UploadDirectoryAsync(Guid, DirectoryPath, ITransferProgressHandler, CancellationToken)"/>
        public Task<TransferJobResult> UploadDirectoryAsync(Guid transferJobId, DirectoryPath source, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken)
        {
            // Keeps the caller's handler but uses default options, which still go through
            // TransferOptionsValidator in the full overload.
            return UploadDirectoryAsync(transferJobId, source, new UploadDirectoryOptions(), transferProgressHandler, cancellationToken);
        }

        /// <inheritdoc cref="ITransferJobClient.UploadDirectoryAsync"/>
        public async Task<TransferJobResult> UploadDirectoryAsync(
            Guid transferJobId,
            DirectoryPath source,
            UploadDirectoryOptions options,
            ITransferProgressHandler transferProgressHandler,
            CancellationToken cancellationToken)
        {
            // Because this method is async, an exception from these checks ends up in the returned
            // Task instead of being thrown at the call site.
            ValidateInput(source, transferProgressHandler);
            // Options are validated only after both null checks, so a null path is reported before
            // any option problem.
            TransferOptionsValidator.Validate(options);

            return await _transferJobFacade.UploadDirectoryAsync(transferJobId, source, options, transferProgressHandler, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc cref="ITransferJobClient.UploadItemsAsync(Guid, IAsyncEnumerable{TransferEntity}, CancellationToken)" />
        public Task<TransferJobResult> UploadItemsAsync(Guid transferJobId, IAsyncEnumerable<TransferEntity> sources, CancellationToken cancellationToken)
        {
            // Defaults are built on every call; no options or handler instances are shared between
            // calls.
            return UploadItemsAsync(transferJobId, sources, new UploadListOfItemsOptions(), new NullTransferProgressHandler(), cancellationToken);
        }

        /// <inheritdoc cref="ITransferJobClient.UploadItemsAsync(Guid, IAsyncEnumerable{TransferEntity}, UploadListOfItemsOptions, CancellationToken)" />
        public Task<TransferJobResult> UploadItemsAsync(Guid transferJobId, IAsyncEnumerable<TransferEntity> sources, UploadListOfItemsOptions options, CancellationToken cancellationToken)
        {
            return UploadItemsAsync(transferJobId, sources, options, new NullTransferProgressHandler(), cancellationToken);
        }

        /// <inheritdoc cref="ITransferJobClient.UploadItemsAsync(Guid, IAsyncEnumerable{TransferEntity}, ITransferProgressHandler, CancellationToken)" />
        public Task<TransferJobResult> UploadItemsAsync(Guid transferJobId, IAsyncEnumerable<TransferEntity> sources, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken)
        {
            return UploadItemsAsync(transferJobId, sources, new UploadListOfItemsOptions(), transferProgressHandler, cancellationToken);
        }

        /// <inheritdoc cref="ITransferJobClient.UploadItemsAsync(Guid, IAsyncEnumerable{TransferEntity}, UploadListOfItemsOptions, ITransferProgressHandler, CancellationToken)" />
        public Task<TransferJobResult> UploadItemsAsync(
            Guid transferJobId,
            IAsyncEnumerable<TransferEntity> sources,
            UploadListOfItemsOptions options,
            ITransferProgressHandler transferProgressHandler,
            CancellationToken cancellationToken)
        {
            // This overload is not async, so an exception thrown by ValidateInput surfaces
            // directly to the caller when the method is called, not when the Task is awaited. Only
            // the two null checks run here; the options are passed on without
            // TransferOptionsValidator.
            ValidateInput(sources, transferProgressHandler);

            // Returns the facade's Task directly instead of awaiting it, so no extra state machine
            // wraps the result.
            return _transferJobFacade.UploadItemsAsync(transferJobId, sources, options, transferProgressHandler, cancellationToken);
        }

        /// <inheritdoc cref="ITransferJobClient.DownloadDirectoryAsync(Guid, DirectoryPath, CancellationToken)" />
        public Task<TransferJobResult> DownloadDirectoryAsync(Guid transferJobId, DirectoryPath destination, CancellationToken cancellationToken)
        {
            // Uses default DownloadDirectoryOptions and a NullTransferProgressHandler.
            return DownloadDirectoryAsync(transferJobId, destination, new DownloadDirectoryOptions(), new NullTransferProgressHandler(), cancellationToken);
        }

        /// <inheritdoc cref="ITransferJobClient.DownloadDirectoryAsync(Guid, DirectoryPath, ITransferProgressHandler, CancellationToken)" />
        public Task<TransferJobResult> DownloadDirectoryAsync(Guid transferJobId, DirectoryPath destination, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken)
        {
            return DownloadDirectoryAsync(transferJobId, destination, new DownloadDirectoryOptions(), transferProgressHandler, cancellationToken);
        }

        /// <inheritdoc cref="ITransferJobClient.DownloadDirectoryAsync(Guid, DirectoryPath, DownloadDirectoryOptions, ITransferProgressHandler, CancellationToken)" />
        public async Task<TransferJobResult> DownloadDirectoryAsync(
            Guid transferJobId,
            DirectoryPath destination,
            DownloadDirectoryOptions options,
            ITransferProgressHandler transferProgressHandler,
            CancellationToken cancellationToken)
        {
            // As in the directory upload, these checks and the option validation run before the
            // facade is called. Any failure is carried by the returned Task.
            ValidateInput(destination, transferProgressHandler);
            TransferOptionsValidator.Validate(options);

            return await _transferJobFacade.DownloadDirectoryAsync(transferJobId, destination, options, transferProgressHandler, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Shared by the directory overloads because DirectoryPath is accepted as a PathBase. The
        /// reported parameter name is "path", not "source" or "destination".
        /// </summary>
        private static void ValidateInput(PathBase path, ITransferProgressHandler transferProgressHandler)
        {
            path.RequireNonNull(nameof(path));
            transferProgressHandler.RequireNonNull(nameof(transferProgressHandler));
        }

        /// <summary>
        /// Overload for item uploads; the sequence is only checked for null here and is not
        /// enumerated.
        /// </summary>
        private static void ValidateInput(IAsyncEnumerable<TransferEntity> sources, ITransferProgressHandler transferProgressHandler)
        {
            sources.RequireNonNull(nameof(sources));
            transferProgressHandler.RequireNonNull(nameof(transferProgressHandler));
        }
    }
}
