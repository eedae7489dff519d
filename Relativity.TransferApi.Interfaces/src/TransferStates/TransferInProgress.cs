/*
 * The state while a transfer is running, reporting the InProgress status code.
 */
using Relativity.TransferApi.Interfaces.Properties;

namespace Relativity.TransferApi.Interfaces.TransferStates
{
	/// <inheritdoc />
	public sealed class TransferInProgress : ITransferState
	{
		/// <summary>
		/// Internal, so only this assembly can create the state.
		/// </summary>
		internal TransferInProgress()
		{
		}

		/// <inheritdoc />
		public string Status => Resources.TransferInProgress;

		/// <inheritdoc />
		public TransferStatusCode? StatusCode => TransferStatusCode.InProgress;
	}
}
