/*
 * Downloads a blob directory to a local path as a Transfer of direction Download and object type
 * Directory. ExecuteAsync turns the request into DMLib directory input through the blob adapter.
 * It passes that input with the transfer context to the transfer manager wrapper and converts the
 * returned DMLib status into a RawTransferResult. Logging, error, authentication, cancellation and
 * progress-guard collaborators go to the Transfer base unchanged.
 */
using System;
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
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Transfers;
using Serilog;

namespace Relativity.TransferApi.Azure.Transfers.Blob
{
	internal class DownloadDirectoryFromBlob : Transfer
	{
		private readonly IBlobTransferAdapter _transferAdapter;
		private readonly IBlobTransferManager _transferManagerWrapper;
		private readonly TransferRequest _transferRequest;
		private readonly ITransferStatusAdapter _transferStatusAdapter;

		public DownloadDirectoryFromBlob(
			TransferRequest transferRequest,
			IExceptionHandler exceptionHandler,
			ITransferStatusAdapter transferStatusAdapter,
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
			_transferRequest = transferRequest;
			_transferStatusAdapter = transferStatusAdapter;
			_transferAdapter = transferAdapter;
			_transferManagerWrapper = transferManagerWrapper;
		}

		public override TransferDirection Direction { get; } = TransferDirection.Download;

		public override TransferObjectType ObjectType { get; } = TransferObjectType.Directory;

		protected override async Task<RawTransferResult> ExecuteAsync(
			Lazy<ITransferContextWrapper> lazyContextWrapper,
			CancellationToken cancellationToken)
		{
			// Adapting runs first, so if it throws, the lazy context is never created.
			CloudTransferInput<CloudBlobDirectory, string, DownloadDirectoryOptions>
				transferDirectoryInput =
					await _transferAdapter.AdaptDownloadDirectoryInputAsync(_transferRequest, cancellationToken)
						.ConfigureAwait(false);

			// Fully qualified to pick DMLib's TransferStatus over any same-named type in the
			// imported namespaces. The result comes from this returned status, not from observed
			// progress as in the single-file transfers.
			global::Microsoft.Azure.Storage.DataMovement.TransferStatus transferStatus =
				await _transferManagerWrapper.DownloadDirectoryAsync(
						transferDirectoryInput,
						lazyContextWrapper.Value.Context,
						cancellationToken)
					.ConfigureAwait(false);

			// Converts the DMLib status into the RawTransferResult handed back to the base class.
			return _transferStatusAdapter.Adapt(transferStatus);
		}
	}
}
