/*
 * Exposes upload, download, item-list and cloud-upload operations in which the caller names both
 * ends of the transfer. Each method packs its arguments into a job request, then hands the base
 * class's ExecuteAsync a callback that asks the supplied job factory for the matching job.
 * ExecuteAsync loads configuration for the job id, builds logging, progress and telemetry around
 * that job and runs it to a TransferJobResult. Every callback here ignores its logger argument and
 * wraps an already created job in a completed task, so no backend lookup happens before the job
 * exists.
 */
using CallaRo.Azure.Interfaces.Transfer;
using CallaRo.Azure.Transfer.Job;
using CallaRo.Azure.Utility;
using CallaRo.Core.Logging;
using CallaRo.Core.Logging.Authentication;
using CallaRo.Core.Transfer.Job;
using CallaRo.Core.Transfer.ProgressReporting;
using CallaRo.Interfaces.Authentication;
using CallaRo.Interfaces.Options;
using CallaRo.Interfaces.Paths;
using CallaRo.Interfaces.ProgressReporting;
using CallaRo.TelemetrySinks.OpenTelemetry;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace CallaRo.Azure.Transfer
{
	/// <summary>
	/// The <see cref="FullPathTransferFacade"/> implements a single full path transfer operation, which orchestrates and unifies different components in a single entry point.
	/// </summary>
	[ExcludeFromCodeCoverage]
	internal class FullPathTransferFacade : TransferFacadeBase, IFullPathTransferFacade
	{
		/// <summary>
		/// All state lives in the base class; the client name, authentication provider and
		/// workspace id are forwarded unchanged.
		/// </summary>
		public FullPathTransferFacade(
			string clientName,
			IRelativityAuthenticationProvider relativityAuthenticationProvider,
			int workspaceId)
			: base(clientName, relativityAuthenticationProvider, workspaceId)
		{
		}

		/// <inheritdoc cref="IFullPathTransferFacade.UploadDirectoryAsync(Guid, DirectoryPath, DirectoryPath, UploadDirectoryOptions, ITransferProgressHandler, CancellationToken)" />
		public async Task<TransferJobResult> UploadDirectoryAsync(
			Guid transferJobId,
			DirectoryPath source,
			DirectoryPath destination,
			UploadDirectoryOptions options,
			ITransferProgressHandler progressHandler,
			CancellationToken token)
		{
			// The request is built before ExecuteAsync runs, so the same transfer job id travels
			// both inside the request and as the separate argument used for configuration and
			// logging.
			UploadDirectoryJobRequest request = new UploadDirectoryJobRequest(transferJobId, source, destination, options);
			// The lambda runs only after the base class has fetched configuration and built the
			// job factory; ConfigureAwait(false) lets the continuation resume without the caller's
			// synchronization context.
			return await ExecuteAsync((x, _) => Task.FromResult(x.CreateUploadDirectory(request)), progressHandler, transferJobId, token).ConfigureAwait(false);
		}

		/// <inheritdoc cref="IFullPathTransferFacade.UploadFileAsync(Guid, FilePath, DirectoryPath, UploadFileOptions, ITransferProgressHandler, CancellationToken)" />
		public async Task<TransferJobResult> UploadFileAsync(
			Guid transferJobId,
			FilePath source,
			DirectoryPath destination,
			UploadFileOptions options,
			ITransferProgressHandler progressHandler,
			CancellationToken token)
		{
			// Unlike the directory upload, the source here is a single FilePath while the
			// destination stays a directory.
			UploadFileJobRequest request = new UploadFileJobRequest(transferJobId, source, destination, options);
			return await ExecuteAsync((x, _) => Task.FromResult(x.CreateUploadFile(request)), progressHandler, transferJobId, token).ConfigureAwait(false);
		}

		/// <inheritdoc cref="IFullPathTransferFacade.DownloadDirectoryAsync(Guid, DirectoryPath, DirectoryPath, DownloadDirectoryOptions, ITransferProgressHandler, CancellationToken)" />
		public async Task<TransferJobResult> DownloadDirectoryAsync(
			Guid transferJobId,
			DirectoryPath source,
			DirectoryPath destination,
			DownloadDirectoryOptions options,
			ITransferProgressHandler progressHandler,
			CancellationToken token)
		{
			// Same shape as the directory upload; only the request type changes, which selects the
			// download job in the factory.
			DownloadDirectoryJobRequest request = new DownloadDirectoryJobRequest(transferJobId, source, destination, options);
			return await ExecuteAsync((x, _) => Task.FromResult(x.CreateDownloadDirectory(request)), progressHandler, transferJobId, token).ConfigureAwait(false);
		}

		/// <inheritdoc cref="IFullPathTransferFacade.DownloadFileAsync(Guid, FilePath, DirectoryPath, DownloadFileOptions, ITransferProgressHandler, CancellationToken)" />
		public async Task<TransferJobResult> DownloadFileAsync(
			Guid transferJobId,
			FilePath source,
			DirectoryPath destination,
			DownloadFileOptions options,
			ITransferProgressHandler progressHandler,
			CancellationToken token)
		{
			DownloadFileJobRequest request = new DownloadFileJobRequest(transferJobId, source, destination, options);
			return await ExecuteAsync((x, _) => Task.FromResult(x.CreateDownloadFile(request)), progressHandler, transferJobId, token).ConfigureAwait(false);
		}

		/// <inheritdoc cref="IFullPathTransferFacade.UploadItemsAsync(Guid, IAsyncEnumerable{TransferEntity}, DirectoryPath, UploadListOfItemsOptions, ITransferProgressHandler, CancellationToken)" />
		public async Task<TransferJobResult> UploadItemsAsync(
			Guid transferJobId,
			IAsyncEnumerable<TransferEntity> sources,
			DirectoryPath destination,
			UploadListOfItemsOptions options,
			ITransferProgressHandler progressHandler,
			CancellationToken token)
		{
			// The request only captures the async sequence of items; this method never enumerates
			// it, so enumeration happens later in whatever consumes the request.
			UploadItemsJobRequest request = new UploadItemsJobRequest(transferJobId, sources, destination, options);

			return await ExecuteAsync((x, _) => Task.FromResult(x.CreateUploadItems(request)), progressHandler, transferJobId, token).ConfigureAwait(false);
		}

		/// <inheritdoc cref="IFullPathTransferFacade.CloudUploadAsync(Guid, CloudLocation, DirectoryPath, CloudUploadOptions, ITransferProgressHandler, CancellationToken)" />
		public async Task<TransferJobResult> CloudUploadAsync(
			Guid transferJobId,
			CloudLocation source,
			DirectoryPath destination,
			CloudUploadOptions options,
			ITransferProgressHandler progressHandler,
			CancellationToken cancellationToken)
		{
			// Target-typed new builds the request; here the source is a cloud location instead of
			// a local path.
			CloudUploadRequest request = new (transferJobId, source, destination, options);

			// The token arrives under a different parameter name but is forwarded to ExecuteAsync
			// exactly as in the other methods.
			return await ExecuteAsync((x, _) => Task.FromResult(x.CreateCloudUpload(request)), progressHandler, transferJobId, cancellationToken).ConfigureAwait(false);
		}
	}
}
