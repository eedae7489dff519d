using System;
using System.Threading;
using System.Threading.Tasks;
using CallaRo.Azure.Interfaces.Diagnostic;
using CallaRo.Azure.Transfer;
using CallaRo.Core.Transfer.Job;
using CallaRo.Interfaces.Authentication;
using CallaRo.Interfaces.Options;
using CallaRo.Interfaces.Paths;
using CallaRo.Interfaces.ProgressReporting;
using CallaRo.Interfaces.ProgressReporting.JobStates;

namespace CallaRo.Azure.Diagnostic
{
	/// <summary>
	/// Runs a throughput check: generates test files locally, uploads them into a throughput-check
	/// directory of the fileshare host as an upload directory job, and turns the job result into
	/// an average transfer rate. The generated files are removed afterwards.
	/// </summary>
	internal sealed class TransferDiagnosticFacade : TransferFacadeBase, ITransferDiagnosticFacade
	{
		private readonly int _workspaceId;
		private readonly IThroughputCheckTestDataGeneratorFactory _testDataGeneratorFactory;
		private readonly ITransferDiagnosticFacadeHelper _helper;

		public TransferDiagnosticFacade(string clientName, IRelativityAuthenticationProvider relativityAuthenticationProvider, int workspaceId)
			: this(clientName, relativityAuthenticationProvider, workspaceId, new ThroughputCheckTestDataGeneratorFactory(), new TransferDiagnosticFacadeHelper())
		{
		}

		/// <summary>
		/// Lets the test data generator factory and the helper be supplied; the public constructor
		/// uses the default implementations.
		/// </summary>
		internal TransferDiagnosticFacade(
			string clientName,
			IRelativityAuthenticationProvider relativityAuthenticationProvider,
			int workspaceId,
			IThroughputCheckTestDataGeneratorFactory testDataGeneratorFactory,
			ITransferDiagnosticFacadeHelper helper)
			: base(clientName, relativityAuthenticationProvider, workspaceId)
		{
			// Kept here as well as in the base, because the registration call needs the workspace
			// id directly.
			_workspaceId = workspaceId;
			_testDataGeneratorFactory = testDataGeneratorFactory;
			_helper = helper;
		}

		public async Task<DiagnosticJobResult> RunThroughputCheckUploadAsync(
			Guid diagnosticJobId,
			FileshareHost destinationFileShare,
			ThroughputCheckUploadDirectoryOptions options,
			ITransferProgressHandler transferProgressHandler,
			CancellationToken cancellationToken)
		{
			using IThroughputCheckTestDataGenerator generator = _testDataGeneratorFactory.Create(options.FilesCount ?? 10, options.FileSize ?? 5 * 1024 * 1024);
			// Generation must finish before generator.Location is read and the upload starts. With
			// no options given, 10 files of 5 * 1024 * 1024 = 5,242,880 bytes are made, 52,428,800
			// bytes in all.
			await generator.GenerateAsync().ConfigureAwait(false);

			var source = new DirectoryPath(generator.Location);
			var destination = new DirectoryPath(ThroughputCheckDestinationProvider.CreateDestinationPath(destinationFileShare, diagnosticJobId));
			var request = new ThroughputCheckUploadDirectoryJobRequest(diagnosticJobId, source, destination, options);

			TransferJobResult result = await ExecuteAsync(
				async (jobFactory, logger) =>
				{
					// Registration is awaited before the upload job is created, so the job is only
					// built once the service has the check registered.
					await _helper.CreateThroughputCheckUploadDirectoryTransferAsync(diagnosticJobId, source, destination, options, RelativityAuthenticationProvider, _workspaceId, logger)
						.ConfigureAwait(false);
					return jobFactory.CreateUploadDirectory(request);
				},
				transferProgressHandler,
				diagnosticJobId,
				cancellationToken).ConfigureAwait(false);

			// A rate is only meaningful for a check that moved every file.
			return result.State is TransferJobCompleted
				? new DiagnosticJobResult(result.TotalBytes, result.Elapsed, diagnosticJobId)
				: new DiagnosticJobResult(diagnosticJobId, $"Throughput check ended as '{result.State?.Status}': {result.TotalFilesFailed} of {result.TotalFilesTransferred + result.TotalFilesFailed + result.TotalFilesSkipped} files failed.");
		}
	}
}
