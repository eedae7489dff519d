/*
 * A terminal state for a transfer that succeeded, reporting the Success status code.
 */
using Relativity.TransferApi.Interfaces.Properties;

namespace Relativity.TransferApi.Interfaces.TransferStates
{
	/// <inheritdoc />
	public sealed class TransferCompleted : ITransferState
	{
		/// <summary>
		/// Internal, so only this assembly can create the state.
		/// </summary>
		internal TransferCompleted()
		{
		}

		/// <inheritdoc />
		public string Status => Resources.TransferCompleted;

		/// <inheritdoc />
		public TransferStatusCode? StatusCode => TransferStatusCode.Success;
	}
}
