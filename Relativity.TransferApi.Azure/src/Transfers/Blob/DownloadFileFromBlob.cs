/*
 * Downloads one blob to a local file and builds the result from DMLib progress rather than from a
 * returned status. ExecuteAsync adapts the request into DMLib file input. It then starts listening
 * on the observable context for the first progress update that reports a transferred, failed or
 * skipped item, starts the download, and waits for both. That update is logged with its counts and
 * paths and turned into a RawTransferResult carrying only bytes and items transferred.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Storage.Blob;
using Microsoft.Azure.Storage.DataMovement;
using Relativity.TransferApi.Azure.Cloud.Adapters.Dto;
using Relativity.TransferApi.Azure.Interfaces.Cloud;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.Blob;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Context;
using Relativity.TransferApi.Azure.Interfaces.Transfers;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Transfers;
using Serilog;

namespace Relativity.TransferApi.Azure.Transfers.Blob
{
	internal class DownloadFileFromBlob : Transfer
	{
		private readonly TransferRequest _request;
		private readonly IBlobTransferAdapter _transferAdapter;

		private readonly IBlobTransferManager _transferManagerWrapper;

		public DownloadFileFromBlob(
			TransferRequest transferRequest,
			IExceptionHandler exceptionHandler,
			IBlobTransferAdapter transferAdapter,
			IBlobTransferManager transferManagerWrapper,
			IObservableTransferContext observableContext,
			ILogger logger,
			IAuthenticationIssueHandler authenticationIssueHandler,
			ITransferCancelledHandler transferCancelledHandler,
			ITransferProgressCompletionGuard transferProgressCompletionGuard)
			: base(
				transferRequest,
				logger,
				exceptionHandler,
				observableContext,
				authenticationIssueHandler,
				transferCancelledHandler,
				transferProgressCompletionGuard)
		{
			_request = transferRequest;
			_transferAdapter = transferAdapter;
			_transferManagerWrapper = transferManagerWrapper;
		}

		public override TransferDirection Direction { get; } = TransferDirection.Download;

		public override TransferObjectType ObjectType { get; } = TransferObjectType.File;

		protected override async Task<RawTransferResult> ExecuteAsync(
			Lazy<ITransferContextWrapper> lazyContextWrapper,
			CancellationToken cancellationToken)
		{
			CloudTransferInput<CloudBlob, string, DownloadOptions>
				downloadFileInput =
					await _transferAdapter.AdaptDownloadFileInputAsync(_request, cancellationToken)
						.ConfigureAwait(false);

			// The listener is set up before the download starts, so a finishing update emitted
			// while the download runs cannot be missed by a late subscription.
			Task<Core.Interfaces.Dto.TransferProgress> observeResultTask =
				GetTaskToObserveResult(ObservableContext, cancellationToken);

			Task transferFileTask = _transferManagerWrapper.DownloadFileAsync(
				downloadFileInput,
				lazyContextWrapper.Value.Context,
				cancellationToken);

			// If the download faults, WhenAll throws that exception. If the download completes
			// without a qualifying update, this waits until one arrives, the sequence ends, or the
			// token cancels the observer task.
			await Task.WhenAll(transferFileTask, observeResultTask).ConfigureAwait(false);

			// Already complete here; awaiting only unwraps the progress value.
			var transferProgress = await observeResultTask.ConfigureAwait(false);

			LogProgress(transferProgress);

			return CreateTransferResult(transferProgress);
		}

		private void LogProgress(Core.Interfaces.Dto.TransferProgress pr)
		{
			// Source and destination paths go through WithSensitiveData and are null-safe, while
			// the counts, exception, type and timestamp are attached as plain properties.
			Logger
				.ForContext(LoggerProperty.ResultsTotalBytesTransferred, pr.BytesTransferred)
				.ForContext(LoggerProperty.ResultsTotalFilesTransferred, pr.ItemsTransferred)
				.ForContext(LoggerProperty.ResultsTotalFilesSkipped, pr.ItemsSkipped)
				.ForContext(LoggerProperty.ResultsTotalFilesFailed, pr.ItemsFailed)
				.WithSensitiveData(LoggerProperty.Source, pr.Source?.AbsolutePath)
				.WithSensitiveData(LoggerProperty.Destination, pr.Destination?.AbsolutePath)
				.ForContext(LoggerProperty.Exception, pr.Exception)
				.ForContext(LoggerProperty.Type, pr.Type)
				.ForContext(LoggerProperty.ResultsTimestamp, pr.Timestamp)
				.Information($"Transfer progress from DMLib on which the result is created.");
		}

		private static Task<Core.Interfaces.Dto.TransferProgress> GetTaskToObserveResult(
			IObservable<Core.Interfaces.Dto.TransferProgress> observableTransferContext,
			CancellationToken cancellationToken)
		{
			// Where filters updates, FirstAsync takes the first that passes, and ToTask subscribes
			// immediately and cancels the task when the token fires. A sequence that ends with no
			// match faults the task.
			return observableTransferContext.Where(IsUpdateFromFinishedTransferOfSingleElement)
				.FirstAsync()
				.ToTask(cancellationToken);
		}

		/// <summary>
		///     Due to internal DMLib code this progress gives <see cref="TransferProgress.ItemsTransferred" />,
		///     <see cref="TransferProgress.ItemsFailed" /> or <see cref="TransferProgress.ItemsSkipped" /> when transfer is
		///     finished
		///     Transfer can still be ongoing even if items number is 0 (for example download structure nodes - always takes more
		///     time)
		///     This progress also does not provide information about transferred directory structure
		///     <see cref="Microsoft.Azure.Storage.DataMovement.DirectoryTransferContext.DirectoryStructure" />
		///     which is used for downloading sections methods
		/// </summary>
		private static bool IsUpdateFromFinishedTransferOfSingleElement(Core.Interfaces.Dto.TransferProgress tp)
		{
			// Example: an update with 0 transferred, 0 failed and 0 skipped is ignored; one with 1
			// failed passes, even though nothing was transferred.
			return tp.ItemsTransferred != 0 || tp.ItemsFailed != 0 || tp.ItemsSkipped != 0;
		}

		private static RawTransferResult CreateTransferResult(
			Core.Interfaces.Dto.TransferProgress result)
		{
			// Only bytes and items transferred are taken, and the last two arguments are always
			// zero. An update with 2048 bytes, 1 transferred and 0 failed gives (2048, 1, 0, 0).
			return new RawTransferResult(result.BytesTransferred, result.ItemsTransferred, 0,
				0);
		}
	}
}
