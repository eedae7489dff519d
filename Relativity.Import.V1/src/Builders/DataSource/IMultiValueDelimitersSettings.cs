namespace Relativity.Import.V1.Builders.DataSource
{
	/// <summary>
	/// The void return ends the nested delimiter callback chain.
	/// </summary>
	public interface IMultiValueDelimitersSettings
	{
		/// <summary>
		/// Configures import with multi-value delmiter
		/// </summary>
		void WithMultiValueDelimiter(char multiValueDelimiter);
	}
}
