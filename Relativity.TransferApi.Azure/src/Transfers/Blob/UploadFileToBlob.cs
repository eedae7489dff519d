/*
 * Uploads one local file to a blob, taking its result from the observable transfer context instead
 * of a status returned by DMLib. ExecuteAsync adapts the request into DMLib file input and begins
 * waiting for the first progress update that counts a transferred, failed or skipped item. It then
 * starts the upload and awaits both tasks. The matched update is logged and reduced to a
 * RawTransferResult of bytes and items transferred.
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
	internal class UploadFileToBlob : Transfer
	{
		private readonly TransferRequest _request;
		private readonly IBlobTransferAdapter _transferAdapter;
		private readonly IBlobTransferManager _transferManagerWrapper;

		public UploadFileToBlob(
			TransferRequest request,
			IExceptionHandler exceptionHandler,
			IBlobTransferAdapter transferAdapter,
			IBlobTransferManager transferManagerWrapper,
			IObservableTransferContext observableContext,
			ILogger logger,
			IAuthenticationIssueHandler authenticationIssueHandler,
			ITransferCancelledHandler transferCancelledHandler,
			ITransferProgressCompletionGuard transferProgressCompletionGuard)
			: base(
				request,
				logger,
				exceptionHandler,
				observableContext,
				authenticationIssueHandler,
				transferCancelledHandler,
				transferProgressCompletionGuard)
		{
			_request = request;
			_transferAdapter = transferAdapter;
			_transferManagerWrapper = transferManagerWrapper;
		}

		public override TransferDirection Direction { get; } = TransferDirection.Upload;

		public override TransferObjectType ObjectType { get; } = TransferObjectType.File;

		protected override async Task<RawTransferResult> ExecuteAsync(
			Lazy<ITransferContextWrapper> lazyContextWrapper,
			CancellationToken cancellationToken)
		{
			CloudTransferInput<string, CloudBlob, UploadOptions>
				uploadFileInput =
					await _transferAdapter.AdaptUploadFileInputAsync(_request, cancellationToken)
						.ConfigureAwait(false);


			// Subscribing before the upload starts means a completion update raised during the
			// upload is seen rather than lost to a later subscription.
			Task<Core.Interfaces.Dto.TransferProgress> observeResultTask =
				GetTaskToObserveResult(ObservableContext, cancellationToken);

			Task transferFileTask = _transferManagerWrapper.UploadFileAsync(
				uploadFileInput,
				lazyContextWrapper.Value.Context,
				cancellationToken);

			// An upload failure surfaces from WhenAll. An upload that ends with no qualifying
			// update keeps this waiting until one arrives, the sequence completes, or cancellation
			// ends the observer task.
			await Task.WhenAll(transferFileTask, observeResultTask).ConfigureAwait(false);

			// The task has already completed, so this only reads its value.
			var transferProgress = await observeResultTask.ConfigureAwait(false);

			LogProgress(transferProgress);

			return CreateTransferResult(transferProgress);
		}

		private void LogProgress(Core.Interfaces.Dto.TransferProgress pr)
		{
			// Counts, exception, type and timestamp are plain log properties; source and
			// destination paths are added through WithSensitiveData and may be null.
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
				.Information("Transfer progress from DMLib on which the result is created.");
		}

		private static Task<Core.Interfaces.Dto.TransferProgress> GetTaskToObserveResult(
			IObservable<Core.Interfaces.Dto.TransferProgress> observableTransferContext,
			CancellationToken cancellationToken)
		{
			// Subscription happens at ToTask, and the token cancels the returned task. A sequence
			// that completes with no matching update faults it through FirstAsync.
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
			// Example: an update that reports bytes but 0 in each item count is skipped; one with
			// ItemsSkipped 1 ends the wait.
			return tp.ItemsTransferred != 0 || tp.ItemsFailed != 0 || tp.ItemsSkipped != 0;
		}

		private static RawTransferResult CreateTransferResult(
			Core.Interfaces.Dto.TransferProgress result)
		{
			// Only bytes and items transferred carry over, with zero for the last two arguments.
			// An update of 512 bytes, 1 transferred and 1 skipped yields (512, 1, 0, 0).
			return new RawTransferResult(result.BytesTransferred, result.ItemsTransferred, 0,
				0);
		}
	}
}
