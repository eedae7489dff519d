namespace Relativity.Import.V1.Builders.Documents
{
	/// <summary>
	/// Both options continue at the file type step.
	/// </summary>
	public interface IWithExtractedTextEncodingForImages
	{
		/// <summary>
		/// Configures extracted text encoding detection to automatic for Images
		/// </summary>
		IWithFileType WithEncodingAutoDetection();

		/// <summary>
		/// Configures extracted text encoding to given encoding
		/// </summary>
		IWithFileType WithEncoding(string encoding);
	}
}
