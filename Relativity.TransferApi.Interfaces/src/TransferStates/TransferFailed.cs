/*
 * A failed transfer whose status code gives the cause. The status text is the same for every
 * cause.
 */
using Relativity.TransferApi.Interfaces.Properties;

namespace Relativity.TransferApi.Interfaces.TransferStates
{
	/// <inheritdoc />
	public sealed class TransferFailed : ITransferState
	{
		/// <summary>
		/// Used when one or more items failed.
		/// </summary>
		internal static TransferFailed FailedDueToFailedItems()
		{
			return new TransferFailed(TransferStatusCode.NonZeroNumberOfFailedItems);
		}

		/// <summary>
		/// Used when the transfer was cancelled from inside, not by the caller. It reports
		/// Interrupted rather than Cancelled.
		/// </summary>
		internal static TransferFailed FailedDueToInternalCancel()
		{
			return new TransferFailed(TransferStatusCode.Interrupted);
		}

		internal TransferFailed(TransferStatusCode statusCode)
		{
			StatusCode = statusCode;
		}

		/// <inheritdoc />
		public string Status => Resources.TransferFailed;

		/// <inheritdoc />
		public TransferStatusCode? StatusCode { get; }
	}
}
