/*
 * Offers the same transfer operations as the full-path facade, but the fileshare end is never
 * passed in: it is read from the directory path registered for the existing job id. Uploads use
 * that path as the destination, downloads as the source. The lookup runs inside the job-creation
 * callback, so it happens after configuration and logging exist and uses the transfer SDK logger.
 * Lookup failures other than credential errors are logged with an explanatory message before the
 * original exception propagates.
 */
using CallaRo.Azure.Interfaces.Transfer;
using CallaRo.Azure.Transfer.Job;
using CallaRo.Azure.Utility;
using CallaRo.Core.Logging;
using CallaRo.Core.Logging.Authentication;
using CallaRo.Core.Transfer.Job;
using CallaRo.Core.Transfer.ProgressReporting;
using CallaRo.Interfaces.Authentication;
using CallaRo.Interfaces.Exceptions;
using CallaRo.Interfaces.Options;
using CallaRo.Interfaces.Paths;
using CallaRo.Interfaces.ProgressReporting;
using CallaRo.TelemetrySinks.OpenTelemetry;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using CallaRo.Core;
using CallaRo.Core.Interfaces.Backend.Connectors;
using PathBase = CallaRo.Interfaces.Paths.PathBase;
using Resources = CallaRo.Core.Properties.Resources;

namespace CallaRo.Azure.Transfer
{
	/// <summary>
	/// The <see cref="TransferJobFacade"/> implements a transfer operation, which orchestrates and unifies different components in a single entry point.
	/// </summary>
	[ExcludeFromCodeCoverage]
	internal class TransferJobFacade : TransferFacadeBase, ITransferJobFacade
	{
		/// <summary>
		/// The base class keeps its workspace id private, so this class stores its own copy for
		/// building the transfer service connector.
		/// </summary>
		private readonly int _workspaceId;

		public TransferJobFacade(
			string clientName,
			IRelativityAuthenticationProvider relativityAuthenticationProvider,
			int workspaceId)
			: base(clientName, relativityAuthenticationProvider, workspaceId)
		{
			_workspaceId = workspaceId;
		}

		/// <inheritdoc cref="ITransferJobFacade.UploadDirectoryAsync(Guid, DirectoryPath, UploadDirectoryOptions, ITransferProgressHandler, CancellationToken)" />
		public async Task<TransferJobResult> UploadDirectoryAsync(
			Guid transferJobId,
			DirectoryPath source,
			UploadDirectoryOptions options,
			ITransferProgressHandler progressHandler,
			CancellationToken token)
		{
			return await ExecuteAsync(
				async (x, logger) =>
				{
					// The destination comes from the job's registration, not the caller; if the
					// lookup throws, the job is never created.
					PathBase destination = await GetFilesharePathAsync(logger, transferJobId).ConfigureAwait(false);
					UploadDirectoryJobRequest request = new UploadDirectoryJobRequest(
						transferJobId,
						source,
						destination,
						options);
					return x.CreateUploadDirectory(request);
				},
				progressHandler,
				transferJobId,
				token).ConfigureAwait(false);
		}

		/// <inheritdoc cref="ITransferJobFacade.UploadFileAsync(Guid, FilePath, UploadFileOptions, ITransferProgressHandler, CancellationToken)" />
		public async Task<TransferJobResult> UploadFileAsync(
			Guid transferJobId,
			FilePath source,
			UploadFileOptions options,
			ITransferProgressHandler progressHandler,
			CancellationToken token)
		{
			return await ExecuteAsync(
				async (x, logger) =>
				{
					// Same lookup as the directory upload, so a single file is uploaded into the
					// job's registered directory.
					PathBase destination = await GetFilesharePathAsync(logger, transferJobId).ConfigureAwait(false);
					UploadFileJobRequest request = new UploadFileJobRequest(
						transferJobId,
						source,
						destination,
						options);
					return x.CreateUploadFile(request);
				},
				progressHandler,
				transferJobId,
				token).ConfigureAwait(false);
		}

		/// <inheritdoc cref="ITransferJobFacade.DownloadDirectoryAsync(Guid, DirectoryPath, DownloadDirectoryOptions, ITransferProgressHandler, CancellationToken)" />
		public async Task<TransferJobResult> DownloadDirectoryAsync(
			Guid transferJobId,
			DirectoryPath destination,
			DownloadDirectoryOptions options,
			ITransferProgressHandler progressHandler,
			CancellationToken token)
		{
			return await ExecuteAsync(
				async (x, logger) =>
				{
					// For downloads the registered path is the source and the caller's directory
					// is the destination.
					PathBase source = await GetFilesharePathAsync(logger, transferJobId).ConfigureAwait(false);
					DownloadDirectoryJobRequest request = new DownloadDirectoryJobRequest(
						transferJobId,
						source,
						destination,
						options);
					return x.CreateDownloadDirectory(request);
				},
				progressHandler,
				transferJobId,
				token).ConfigureAwait(false);
		}

		/// <inheritdoc cref="ITransferJobFacade.DownloadFileAsync(Guid, DirectoryPath, DownloadFileOptions, ITransferProgressHandler, CancellationToken)" />
		public async Task<TransferJobResult> DownloadFileAsync(
			Guid transferJobId,
			DirectoryPath destination,
			DownloadFileOptions options,
			ITransferProgressHandler progressHandler,
			CancellationToken token)
		{
			return await ExecuteAsync(
				async (x, logger) =>
				{
					// The file download also resolves the job's directory path, not a file path,
					// and passes that directory as the source.
					PathBase source = await GetFilesharePathAsync(logger, transferJobId).ConfigureAwait(false);
					DownloadFileJobRequest request = new DownloadFileJobRequest(
						transferJobId,
						source,
						destination,
						options);
					return x.CreateDownloadFile(request);
				},
				progressHandler,
				transferJobId,
				token).ConfigureAwait(false);
		}

		/// <inheritdoc cref="ITransferJobFacade.UploadItemsAsync(Guid, IAsyncEnumerable{TransferEntity}, UploadListOfItemsOptions, ITransferProgressHandler, CancellationToken)" />
		public async Task<TransferJobResult> UploadItemsAsync(
			Guid transferJobId,
			IAsyncEnumerable<TransferEntity> sources,
			UploadListOfItemsOptions options,
			ITransferProgressHandler progressHandler,
			CancellationToken token)
		{
			return await ExecuteAsync(
				async (x, logger) =>
				{
					// The item sequence is captured into the request only after the path lookup
					// succeeds.
					PathBase destination = await GetFilesharePathAsync(logger, transferJobId).ConfigureAwait(false);

					UploadItemsJobRequest request = new UploadItemsJobRequest(transferJobId, sources, destination, options);

					return x.CreateUploadItems(request);
				},
				progressHandler,
				transferJobId,
				token).ConfigureAwait(false);
		}

		/// <summary>
		/// Each call builds a new transfer service connector with the shared authentication
		/// provider and workspace id, wraps it in a job-based path provider and asks it for the
		/// job's directory path; nothing is cached between calls.
		/// </summary>
		private async Task<PathBase> GetFilesharePathAsync(ILogger logger, Guid transferJobId)
		{
			try
			{
				ITransferServiceConnector transferServiceConnector = TransferServiceConnectorBuilder.CreateTransferServiceConnector(logger, RelativityAuthenticationProvider, _workspaceId);
				var pathProviderFactory = new JobBasedPathProviderFactory();
				return await pathProviderFactory.Create(transferServiceConnector, logger).GetDirectoryPathAsync(transferJobId).ConfigureAwait(false);
			}
			catch (Exception ex) when (ex is not FailedToAcquireCredentialsException)
			{
				// Credential failures skip this block and propagate untouched; any other failure,
				// including a missing job, is wrapped here for logging.
				ex = new TransferJobInternalErrorException(Resources.FailedToGetFilesharePathException, ex);
				logger.Error(ex, "Failed to acquire fileshare path from existing job. Obtaining fileshare path is often the first communication attempt with Kepler services. Failure might not necessarily mean an issue with the particular endpoint, but rather indicate a more general problem - transient network issues, R1 environmental instability, an authentication issue, etc. Check inner exception for details.");
				// The bare throw rethrows the original caught exception; the wrapper assigned to
				// ex appears only in the log entry.
				throw;
			}
		}
	}
}
