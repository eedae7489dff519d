namespace Relativity.Import.V1.Builders.Documents
{
	/// <summary>
	/// Both options continue at the transcript step.
	/// </summary>
	public interface IWithFileEncoding
	{
		/// <summary>
		/// Configures encoding to machine's default encoding i.e. UTF-8 for text files
		/// </summary>
		IWithTranscript WithEncodingAutoDetection();
		
		/// <summary>
		/// Sets the encoding to given encoding
		/// </summary>
		/// <param name="encoding">Supported encodings (UTF-8|UTF-16LE|UTF-16BE|Windows-1252) case-sensitive</param>
		IWithTranscript WithEncoding(string encoding);
	}
}
