using System;
using System.Threading.Tasks;
using CallaRo.Interfaces.Authentication;
using CallaRo.Interfaces.Options;
using CallaRo.Interfaces.Paths;
using Serilog;

namespace CallaRo.Azure.Interfaces.Diagnostic
{
    /// <summary>
    /// Sets up the upload used by a diagnostic run with an explicit source, destination, workspace
    /// and logger.
    /// </summary>
    internal interface ITransferDiagnosticFacadeHelper
    {
        /// <summary>
        /// Asynchronously uploads a artificially generated files for diagnostic purposes
        /// </summary>
        /// <param name="transferJobId">The transfer job unique identifier.</param>
        /// <param name="source">The throughput check upload source options.</param>
        /// <param name="destination">The throughput check upload destination options.</param>
        /// <param name="options">The options to use with upload directory operation.</param>
        /// <param name="relativityAuthenticationProvider">The <see cref="IRelativityAuthenticationProvider"/>.</param>
        /// <param name="workspaceId">The target workspace identifier for transfer operation.</param>
        /// <param name="logger">The logger instance.</param>
        /// <returns>The asynchronous operation task.</returns>
        Task CreateThroughputCheckUploadDirectoryTransferAsync(
            Guid transferJobId,
            DirectoryPath source,
            DirectoryPath destination,
            UploadDirectoryOptions options,
            IRelativityAuthenticationProvider relativityAuthenticationProvider,
            int workspaceId,
            ILogger logger);
    }
}
