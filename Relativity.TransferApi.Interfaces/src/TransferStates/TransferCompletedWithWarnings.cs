/*
 * A transfer that finished while skipping some items. Warnings here means the
 * NonZeroNumberOfSkippedItems status code.
 */
using Relativity.TransferApi.Interfaces.Properties;

namespace Relativity.TransferApi.Interfaces.TransferStates
{
	/// <inheritdoc />
	public sealed class TransferCompletedWithWarnings : ITransferState
	{
		/// <summary>
		/// Internal, so only this assembly can create the state.
		/// </summary>
		internal TransferCompletedWithWarnings()
		{
		}

		/// <inheritdoc />
		public string Status => Resources.TransferCompletedWithWarnings;

		/// <inheritdoc />
		public TransferStatusCode? StatusCode => TransferStatusCode.NonZeroNumberOfSkippedItems;
	}
}
