/*
 * Upload counterpart of DownloadEmptyDirectoriesFromDataLake: it inherits the whole
 * empty-directory flow from EmptyDirectoriesTransfer and passes the constructor arguments through
 * unchanged.
 */
using Relativity.TransferApi.Azure.Interfaces.Transfers;
using Relativity.TransferApi.Azure.Interfaces.Transfers.EmptyDirectories;
using Relativity.TransferApi.Azure.Transfers.DataLake.EmptyDirectories;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Transfers;
using Serilog;

namespace Relativity.TransferApi.Azure.Transfers.DataLake.Upload
{
	internal class UploadEmptyDirectoriesToDataLake : EmptyDirectoriesTransfer
	{
		public UploadEmptyDirectoriesToDataLake(TransferRequest transferRequest, IEmptyDirectoriesTransferManager emptyDirectoriesTransferManager,
			ITransferContext transferContext, IExceptionHandler exceptionHandler, ILogger logger, IAuthenticationIssueHandler authenticationIssueHandler,
			ITransferCancelledHandler transferCancelledHandler, ITransferProgressCompletionGuard transferProgressCompletionGuard) : base(transferRequest,
			emptyDirectoriesTransferManager,
			transferContext, exceptionHandler, logger, authenticationIssueHandler, transferCancelledHandler, transferProgressCompletionGuard)
		{
		}

		/// <summary>
		/// Direction Upload is the only difference from the download class. ObjectType stays
		/// Directory because this transfer creates directories rather than files.
		/// </summary>
		public override TransferDirection Direction => TransferDirection.Upload;
		public override TransferObjectType ObjectType => TransferObjectType.Directory;
	}
}
