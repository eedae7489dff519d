namespace CallaRo.Interfaces.ProgressReporting.JobStates
{
	using Properties;

	/// <summary>
	/// Represents the completed sate of a transfer job.
	/// </summary>
	public sealed class TransferJobCompleted : ITransferJobState
	{
		/// <summary>
		/// Status comes from the Succeeded resource, so its text differs from the class name.
		/// </summary>
		internal TransferJobCompleted()
		{
		}

		/// <inheritdoc />
		public string Status => Resources.TransferJobSucceeded;
	}
}
