namespace CallaRo.Interfaces.ProgressReporting.JobStates
{
	using Properties;

	/// <summary>
	/// Represents the interruption of a transfer job due to a warning.
	/// </summary>
	public sealed class TransferJobCompletedWithWarnings : ITransferJobState
	{
		/// <summary>
		/// The constructor is internal. Status is localized text, so compare states by type, not by
		/// string.
		/// </summary>
		internal TransferJobCompletedWithWarnings()
		{
		}

		/// <inheritdoc />
		public string Status => Resources.TransferJobCompletedWithWarnings;
	}
}
