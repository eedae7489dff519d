namespace Relativity.Import.V1.Builders.DataSource
{
	/// <summary>
	/// Third step of the nested delimiter chain, after quote.
	/// </summary>
	public interface INewLineDelimitersSettings
	{
		/// <summary>
		/// Configures import with newline delimiter
		/// </summary>
		/// <returns>Interface for configuring nested value delimiter</returns>
		INestedValueDelimitersSettings WithNewLineDelimiter(char newLineDelimiter);
	}
}
