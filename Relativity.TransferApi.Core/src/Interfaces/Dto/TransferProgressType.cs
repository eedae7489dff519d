namespace Relativity.TransferApi.Core.Interfaces.Dto
{
	/// <summary>
	/// The kind of a <see cref="TransferProgress"/> record.
	/// </summary>
	internal enum TransferProgressType
	{
		Statistics,
		ItemSucceeded,
		ItemFailed,
		ItemSkipped,
		TransferRestarted,

		// The storage client's code names the same kinds as follows. Its statistics aggregator
		// counts failures itself, replaces the totals on each statistics record, resets failures on
		// a restart and passes succeeded and skipped items on without counting them.
		StatsOnly = Statistics,
		Completed = Statistics,
		Started = ItemSucceeded,
		StartFailed = ItemSkipped,
		Failed = ItemFailed,
		Skipped = ItemSkipped,
		BatchTransferRestarted = TransferRestarted
	}
}
