/*
 * Copies the SDK's TransferStatus counters into a RawTransferResult: bytes transferred, then files
 * transferred, skipped and failed, in that constructor order. No values are computed or checked.
 */
using Microsoft.Azure.Storage.DataMovement;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters;
using Relativity.TransferApi.Core.Transfers;

namespace Relativity.TransferApi.Azure.Cloud.Adapters
{
	internal class TransferStatusAdapter : ITransferStatusAdapter
	{
		public RawTransferResult Adapt(TransferStatus transferStatus)
		{
			return new RawTransferResult(
				transferStatus.BytesTransferred,
				transferStatus.NumberOfFilesTransferred,
				transferStatus.NumberOfFilesSkipped,
				transferStatus.NumberOfFilesFailed);
		}
	}
}
