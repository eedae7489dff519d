/*
 * Uploads a local directory to a blob directory as a Transfer of direction Upload and object type
 * Directory. ExecuteAsync adapts the request into DMLib directory input with a local path source
 * and a CloudBlobDirectory destination. It hands that input with the transfer context to the
 * transfer manager wrapper and converts DMLib's returned status into a RawTransferResult. The base
 * Transfer receives the logging, error, authentication, cancellation and progress-guard
 * collaborators.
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
	internal class UploadDirectoryToBlob : Transfer
	{
		private readonly IBlobTransferAdapter _transferAdapter;
		private readonly IBlobTransferManager _transferManagerWrapper;
		private readonly TransferRequest _transferRequest;
		private readonly ITransferStatusAdapter _transferStatusAdapter;

		public UploadDirectoryToBlob(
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
			_transferManagerWrapper = transferManagerWrapper;
			_transferAdapter = transferAdapter;
			_transferRequest = transferRequest;
			_transferStatusAdapter = transferStatusAdapter;
		}

		public override TransferDirection Direction { get; } = TransferDirection.Upload;

		public override TransferObjectType ObjectType { get; } = TransferObjectType.Directory;

		protected override async Task<RawTransferResult> ExecuteAsync(
			Lazy<ITransferContextWrapper> lazyContextWrapper,
			CancellationToken cancellationToken)
		{
			// Adaptation is awaited before the lazy context is read, so a failure here leaves the
			// context uncreated.
			CloudTransferInput<string, CloudBlobDirectory, UploadDirectoryOptions>
				uploadDirectoryDestination =
					await _transferAdapter.AdaptUploadDirectoryInputAsync(_transferRequest, cancellationToken)
						.ConfigureAwait(false);

			// global:: selects DMLib's TransferStatus. Unlike the single-file uploads, the result
			// is taken from this returned status instead of from observed progress updates.
			global::Microsoft.Azure.Storage.DataMovement.TransferStatus transferStatus =
				await _transferManagerWrapper.UploadDirectoryAsync(
						uploadDirectoryDestination,
						lazyContextWrapper.Value.Context,
						cancellationToken)
					.ConfigureAwait(false);

			// Turns the DMLib status into the result passed back to the base class.
			return _transferStatusAdapter.Adapt(transferStatus);
		}
	}
}
