using System;
using System.Threading;
using System.Threading.Tasks;
using CallaRo.Azure.Diagnostic;
using CallaRo.Azure.Interfaces.Diagnostic;
using CallaRo.Azure.Utility;
using CallaRo.Core.Extensions;
using CallaRo.Interfaces;
using CallaRo.Interfaces.Authentication;
using CallaRo.Interfaces.Options;
using CallaRo.Interfaces.Paths;
using CallaRo.Interfaces.ProgressReporting;

namespace CallaRo.Azure.Clients
{
    /// <inheritdoc cref="ITransferDiagnosticClient"/>
    internal class AzureTransferDiagnosticClient : ITransferDiagnosticClient
    {
        private readonly ITransferDiagnosticFacade _transferDiagnosticFacade;

        /// <summary>
        /// Each client owns one facade bound to the given client name, authentication provider and
        /// workspace id for its whole life.
        /// </summary>
        internal AzureTransferDiagnosticClient(string clientName, IRelativityAuthenticationProvider relAuthenticationProvider, int workspaceId)
        {
            _transferDiagnosticFacade = new TransferDiagnosticFacade(clientName, relAuthenticationProvider, workspaceId);
        }

        public Task<DiagnosticJobResult> RunThroughputCheckUploadAsync(Guid diagnosticJobId, FileshareHost destinationFileShare, ThroughputCheckUploadDirectoryOptions options, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken)
        {
            // Null checks run before option validation, so a missing share or handler is reported
            // first; the job id and token are forwarded unchecked.
            destinationFileShare.RequireNonNull(nameof(destinationFileShare));
            transferProgressHandler.RequireNonNull(nameof(transferProgressHandler));
            TransferOptionsValidator.Validate(options);
            return _transferDiagnosticFacade.RunThroughputCheckUploadAsync(diagnosticJobId, destinationFileShare, options, transferProgressHandler, cancellationToken);
        }
    }
}
