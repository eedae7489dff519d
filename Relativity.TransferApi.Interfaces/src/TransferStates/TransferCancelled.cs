/*
 * A terminal state for a cancelled transfer, reporting the Cancelled status code.
 */
using Relativity.TransferApi.Interfaces.Properties;

namespace Relativity.TransferApi.Interfaces.TransferStates
{
	/// <inheritdoc />
	public sealed class TransferCancelled : ITransferState
	{
		/// <summary>
		/// Internal, so only this assembly can create the state.
		/// </summary>
		internal TransferCancelled()
		{
		}

		/// <inheritdoc />
		public string Status => Resources.TransferCancelled;

		/// <inheritdoc />
		public TransferStatusCode? StatusCode => TransferStatusCode.Cancelled;
	}
}
