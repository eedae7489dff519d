/*
 * Reports true only when a transfer status shows no bytes moved and no files transferred, failed
 * or skipped.
 */
using Microsoft.Azure.Storage.DataMovement;

namespace Relativity.TransferApi.Azure.Cloud.Extensions
{
	internal static class TransferStatusExtensions
	{
		internal static bool IsEmpty(this TransferStatus transferStatus)
		{
			return transferStatus.BytesTransferred == 0 &&
				transferStatus.NumberOfFilesTransferred == 0 &&
				transferStatus.NumberOfFilesFailed == 0 &&
				transferStatus.NumberOfFilesSkipped == 0;
		}
	}
}
