using System;
using System.Threading;
using System.Threading.Tasks;
using CallaRo.Interfaces.Options;
using CallaRo.Interfaces.Paths;
using CallaRo.Interfaces.ProgressReporting;

namespace CallaRo.Azure.Interfaces.Diagnostic
{
    /// <summary>
    /// Runs a throughput check by uploading generated data to a chosen file share instead of caller
    /// files.
    /// </summary>
    internal interface ITransferDiagnosticFacade
    {
        /// <summary>
        /// Asynchronously uploads a artificially generated files for diagnostic purposes
        /// </summary>
        /// <param name="diagnosticJobId">The transfer job unique identifier.</param>
        /// <param name="destinationFileShare">Fileshare identification.</param>
        /// <param name="options">The options to use with upload directory operation.</param>
        /// <param name="transferProgressHandler">The progress handler that will be used to report the progress of the job.</param>
        /// <param name="cancellationToken">The CT.</param>
        /// <returns>The asynchronous operation task.</returns>
        Task<DiagnosticJobResult> RunThroughputCheckUploadAsync(Guid diagnosticJobId, FileshareHost destinationFileShare, ThroughputCheckUploadDirectoryOptions options, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken);
    }
}
