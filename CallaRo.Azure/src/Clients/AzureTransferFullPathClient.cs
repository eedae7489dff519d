using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CallaRo.Azure.Interfaces.Transfer;
using CallaRo.Azure.Transfer;
using CallaRo.Azure.Utility;
using CallaRo.Core.Extensions;
using CallaRo.Interfaces;
using CallaRo.Interfaces.Authentication;
using CallaRo.Interfaces.Options;
using CallaRo.Interfaces.Paths;
using CallaRo.Interfaces.ProgressReporting;

namespace CallaRo.Azure.Clients
{
    /// <inheritdoc cref="ITransferFullPathClient"/>
    internal class AzureTransferFullPathClient : ITransferFullPathClient
    {
        private readonly IFullPathTransferFacade _fullPathTransferFacade;

        /// <summary>
        /// Each client owns one facade bound to the given client name, authentication provider and
        /// workspace id.
        /// </summary>
        internal AzureTransferFullPathClient(string clientName, IRelativityAuthenticationProvider relAuthenticationProvider, int workspaceId)
        {
            _fullPathTransferFacade = new FullPathTransferFacade(clientName, relAuthenticationProvider, workspaceId);
        }

        public Task<TransferJobResult> UploadFileAsync(Guid transferJobId, FilePath source, DirectoryPath destination, UploadFileOptions options, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken)
        {
            // Argument null checks run before option validation, so a null path or handler is
            // reported ahead of any option problem.
            ValidateInput(source, destination, transferProgressHandler);
            TransferOptionsValidator.Validate(options);
            return _fullPathTransferFacade.UploadFileAsync(transferJobId, source, destination, options, transferProgressHandler, cancellationToken);
        }

        public Task<TransferJobResult> UploadDirectoryAsync(Guid transferJobId, DirectoryPath source, DirectoryPath destination, UploadDirectoryOptions options, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken)
        {
            ValidateInput(source, destination, transferProgressHandler);
            TransferOptionsValidator.Validate(options);
            return _fullPathTransferFacade.UploadDirectoryAsync(transferJobId, source, destination, options, transferProgressHandler, cancellationToken);
        }

        /// <summary>
        /// Unlike the file and directory calls, options here go to the facade without passing
        /// through TransferOptionsValidator; only the item stream, destination and handler are
        /// checked.
        /// </summary>
        public Task<TransferJobResult> UploadItemsAsync(Guid transferJobId, IAsyncEnumerable<TransferEntity> sources, DirectoryPath destination, UploadListOfItemsOptions options, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken)
        {
            sources.RequireNonNull(nameof(sources));
            destination.RequireNonNull(nameof(destination));
            transferProgressHandler.RequireNonNull(nameof(transferProgressHandler));
            return _fullPathTransferFacade.UploadItemsAsync(transferJobId, sources, destination, options, transferProgressHandler, cancellationToken);
        }

        public Task<TransferJobResult> DownloadFileAsync(Guid transferJobId, FilePath source, DirectoryPath destination, DownloadFileOptions options, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken)
        {
            ValidateInput(source, destination, transferProgressHandler);
            TransferOptionsValidator.Validate(options);
            return _fullPathTransferFacade.DownloadFileAsync(transferJobId, source, destination, options, transferProgressHandler, cancellationToken);
        }

        public Task<TransferJobResult> DownloadDirectoryAsync(Guid transferJobId, DirectoryPath source, DirectoryPath destination, DownloadDirectoryOptions options, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken)
        {
            ValidateInput(source, destination, transferProgressHandler);
            TransferOptionsValidator.Validate(options);
            return _fullPathTransferFacade.DownloadDirectoryAsync(transferJobId, source, destination, options, transferProgressHandler, cancellationToken);
        }

        /// <summary>
        /// As with item uploads, only the cloud location, destination and handler are checked;
        /// options are forwarded without TransferOptionsValidator.
        /// </summary>
        public Task<TransferJobResult> CloudUploadAsync(Guid transferJobId, CloudLocation source, DirectoryPath destination, CloudUploadOptions options, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken)
        {
            source.RequireNonNull(nameof(source));
            destination.RequireNonNull(nameof(destination));
            transferProgressHandler.RequireNonNull(nameof(transferProgressHandler));
            return _fullPathTransferFacade.CloudUploadAsync(transferJobId, source, destination, options, transferProgressHandler, cancellationToken);
        }

        /// <summary>
        /// Shared by the path-based calls; checks run in the order source, destination, handler, so
        /// the first null one is the one named. It takes any PathBase, so file and directory paths
        /// get the same checks.
        /// </summary>
        private static void ValidateInput(PathBase source, PathBase destination, ITransferProgressHandler transferProgressHandler)
        {
            source.RequireNonNull(nameof(source));
            destination.RequireNonNull(nameof(destination));
            transferProgressHandler.RequireNonNull(nameof(transferProgressHandler));
        }
    }
}
