namespace Relativity.Import.V1.Builders.DataSource
{
	/// <summary>
	/// Second step of the nested delimiter chain, after column.
	/// </summary>
	public interface IQuoteDelimitersSettings
	{
		/// <summary>
		/// Configures import with quote delimiter
		/// </summary>
		/// <returns>Interface for configuring newline delimiter</returns>
		INewLineDelimitersSettings WithQuoteDelimiter(char quoteDelimiter);
	}
}
