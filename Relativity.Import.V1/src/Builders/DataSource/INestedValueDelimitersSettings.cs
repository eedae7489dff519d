namespace Relativity.Import.V1.Builders.DataSource
{
	/// <summary>
	/// Fourth step of the nested delimiter chain, before multi-value.
	/// </summary>
	public interface INestedValueDelimitersSettings
	{
		/// <summary>
		/// Configures import with nested value delimiter
		/// </summary>
		/// <returns>Interface for configuring mulit-value delmiter</returns>
		IMultiValueDelimitersSettings WithNestedValueDelimiter(char nestedValueDelimiter);
	}
}
