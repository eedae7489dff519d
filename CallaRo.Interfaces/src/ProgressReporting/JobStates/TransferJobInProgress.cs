namespace CallaRo.Interfaces.ProgressReporting.JobStates
{
	using Properties;

	/// <summary>
	/// Represents the pending state of a transfer job.
	/// </summary>
	public sealed class TransferJobInProgress : ITransferJobState
	{
		/// <summary>
		/// This is also the fallback state that TransferJobStatistics uses when it receives a null
		/// job state.
		/// </summary>
		internal TransferJobInProgress()
		{
		}

		/// <inheritdoc />
		public string Status => Resources.TransferJobInProgress;
	}
}
