namespace CallaRo.Interfaces.Builder
{
	/// <summary>
	/// Builds a job-based transfer client.
	/// </summary>
	public interface ITransferJobClientBuilder
	{
		/// <summary>Builds the client.</summary>
		/// <returns>The client.</returns>
		ITransferJobClient Build();
	}

	/// <summary>
	/// Builds a full-path transfer client.
	/// </summary>
	public interface ITransferFullPathClientBuilder
	{
		/// <summary>Builds the client.</summary>
		/// <returns>The client.</returns>
		ITransferFullPathClient Build();
	}

	/// <summary>
	/// Builds a diagnostic transfer client.
	/// </summary>
	public interface ITransferDiagnosticClientBuilder
	{
		/// <summary>Builds the client.</summary>
		/// <returns>The client.</returns>
		ITransferDiagnosticClient Build();
	}
}
