namespace Relativity.Import.V1.Builders.DataSource
{
	/// <summary>
	/// Entry point of the nested delimiter chain passed to WithDelimiters.
	/// </summary>
	public interface IColumnDelimitersSettings
	{
		/// <summary>
		/// Configures import with specific column delimiter
		/// </summary>
		/// <param name="columnDelimiter">Column delimiter</param>
		/// <returns>Interface for configuring quote delimiter</returns>
		IQuoteDelimitersSettings WithColumnDelimiters(char columnDelimiter);
	}
}
