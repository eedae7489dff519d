/*
 * Uploads a list of transfer items to blob storage as a Transfer subclass. The base class supplies
 * the surrounding handlers and the observable context. ExecuteAsync converts the request into a
 * cloud input of items, a blob directory and upload directory options, then hands it to the blob
 * transfer manager. It translates the returned data movement status into a RawTransferResult.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Storage.Blob;
using Microsoft.Azure.Storage.DataMovement.Dto;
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
using TransferStatus = Microsoft.Azure.Storage.DataMovement.TransferStatus;
using UploadDirectoryOptions = Microsoft.Azure.Storage.DataMovement.UploadDirectoryOptions;

namespace Relativity.TransferApi.Azure.Transfers.DataLake.Upload
{
	internal class UploadItemsToBlob : Transfer
	{
		private readonly IBlobTransferAdapter _transferAdapter;
		private readonly IBlobTransferManager _transferManagerWrapper;
		/// <summary>
		/// Kept as the items-specific request type because AdaptUploadItemsInputAsync takes it; the
		/// base constructor receives the same object.
		/// </summary>
		private readonly TransferItemsRequest _transferRequest;
		private readonly ITransferStatusAdapter _transferStatusAdapter;

		public UploadItemsToBlob(TransferItemsRequest transferRequest, IExceptionHandler exceptionHandler, ITransferStatusAdapter transferStatusAdapter,
			IBlobTransferAdapter transferAdapter, IBlobTransferManager transferManagerWrapper, IObservableTransferContext observableContext, ILogger logger,
			IAuthenticationIssueHandler authenticationIssueHandler, ITransferCancelledHandler transferCancelledHandler,
			ITransferProgressCompletionGuard transferProgressCompletionGuard)
			: base(transferRequest, logger, exceptionHandler, observableContext, authenticationIssueHandler, transferCancelledHandler,
					transferProgressCompletionGuard)
		{
			_transferRequest = transferRequest;
			_transferStatusAdapter = transferStatusAdapter;
			_transferAdapter = transferAdapter;
			_transferManagerWrapper = transferManagerWrapper;
		}

		public override TransferDirection Direction => TransferDirection.Upload;
		/// <summary>
		/// ObjectType is File, unlike the empty-directory transfers in this folder, which report
		/// Directory.
		/// </summary>
		public override TransferObjectType ObjectType => TransferObjectType.File;

		protected override async Task<RawTransferResult> ExecuteAsync(System.Lazy<ITransferContextWrapper> lazyContextWrapper, CancellationToken cancellationToken)
		{
			CloudTransferInput<System.Collections.Generic.IEnumerable<TransferItem>, CloudBlobDirectory, UploadDirectoryOptions>
					request = await _transferAdapter.AdaptUploadItemsInputAsync(_transferRequest, cancellationToken).ConfigureAwait(false);
			// Reading Value creates the context wrapper here if it was not created yet, after the
			// input has been adapted. The manager receives the wrapper's Context together with the
			// adapted request.
			TransferStatus transferStatus = await _transferManagerWrapper.UploadItemsAsync(request, lazyContextWrapper.Value.Context, cancellationToken).ConfigureAwait(false);
			return _transferStatusAdapter.Adapt(transferStatus);
		}
	}
}
