namespace CallaRo.Interfaces.ProgressReporting.JobStates
{
	using Properties;

	/// <summary>
	/// Represents the canceled state of a transfer job.
	/// </summary>
	public sealed class TransferJobCancelled : ITransferJobState
	{
		/// <summary>
		/// The constructor is internal, so only this assembly creates states. Callers should
		/// identify them by type.
		/// </summary>
		internal TransferJobCancelled()
		{
		}

		/// <inheritdoc />
		public string Status => Resources.TransferJobCancelled;
	}
}
