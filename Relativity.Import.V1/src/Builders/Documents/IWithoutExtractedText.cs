namespace Relativity.Import.V1.Builders.Documents
{
	/// <summary>
	/// The only step offered after WithProduction.
	/// </summary>
	public interface IWithoutExtractedText
	{
		/// <summary>
		/// Skips import of extracted text
		/// </summary>
		IWithFileType WithoutExtractedText();
	}
}
