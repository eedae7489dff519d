namespace CallaRo.Interfaces.ProgressReporting.JobStates
{
	using CallaRo.Interfaces.Properties;

	/// <summary>
	/// Represents the interruption of a transfer job due to errors.
	/// </summary>
	public sealed class TransferJobFailed : ITransferJobState
	{
		/// <summary>
		/// Creation stays inside this assembly. Status text follows Resources.Culture, or the
		/// current UI culture when that is null.
		/// </summary>
		internal TransferJobFailed()
		{
		}

		/// <inheritdoc />
		public string Status => Resources.TransferJobFailed;
	}
}
