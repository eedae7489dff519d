/*
 * A transfer state carries a text status and an optional code; TransferStatistics reports zero
 * remaining time for any state that is not TransferInProgress.
 */
namespace Relativity.TransferApi.Interfaces.TransferStates
{
	public interface ITransferState
	{
		string Status { get; }

		TransferStatusCode? StatusCode { get; }
	}
}
