namespace Relativity.TransferApi.Core.Interfaces.Dto
{
	/// <summary>
	/// The kind of a <see cref="TransferProgress"/> record.
	/// </summary>
	internal enum TransferProgressType
	{
		Started,
		StartFailed,
		Statistics,
		StatsOnly,
		ItemSucceeded,
		ItemFailed,
		ItemSkipped,
		TransferRestarted,
		BatchTransferRestarted,
		Completed,
		Failed,
		Skipped
	}
}
