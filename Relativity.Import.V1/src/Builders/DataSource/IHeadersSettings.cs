namespace Relativity.Import.V1.Builders.DataSource
{
	/// <summary>
	/// Reached only from the load file path; Opticon imports skip straight to end of line.
	/// </summary>
	public interface IHeadersSettings
	{
		/// <summary>
		/// Configures import to assume that first line contains headers
		/// </summary>
		/// <returns>Interface for configuring end of line encoding</returns>
		IEndOfLineSettings WithFirstLineContainingHeaders();
		
		/// <summary>
		/// Configures import to assume that first line does not contain headers
		/// </summary>
		/// <returns>Interface for configuring end of line encoding</returns>
		IEndOfLineSettings WithoutFirstLineContainingHeaders();
	}
}
