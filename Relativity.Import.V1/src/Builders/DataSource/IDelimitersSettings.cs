namespace Relativity.Import.V1.Builders.DataSource
{
	/// <summary>
	/// Load file delimiter step; both options continue at the headers step.
	/// </summary>
	public interface IDelimitersSettings
	{
		/// <summary>
		/// Configures import with custom delimiters
		/// </summary>
		/// <param name="delimiterSettings">Configures individual delimiters settings</param>
		/// <returns>Interface for configuring headers</returns>
		IHeadersSettings WithDelimiters(System.Action<IColumnDelimitersSettings> delimiterSettings);
		
		/// <summary>
		/// Configures import with default kCura v7 delimiters
		/// </summary>
		/// <returns>Interface for configuring headers</returns>
		IHeadersSettings WithDefaultDelimiters();
	}
}
