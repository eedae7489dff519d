using Relativity.TransferApi.Core.Transfers;

namespace Relativity.TransferApi.Core.Interfaces.Transfers
{
	/// <summary>
	/// Makes the transfer for one request, by kind of transfer.
	/// </summary>
	internal interface ITransferFactory
	{
		ITransfer CreateFilesUpload(TransferRequest transferRequest);

		ITransfer CreateFileUpload(TransferRequest transferRequest);

		ITransfer CreateDirectoryUpload(TransferRequest transferRequest);

		ITransfer CreateFileDownload(TransferRequest transferRequest);

		ITransfer CreateDirectoryDownload(TransferRequest transferRequest);

		ITransfer CreateUploadItems(TransferItemsRequest transferRequest);
	}
}
