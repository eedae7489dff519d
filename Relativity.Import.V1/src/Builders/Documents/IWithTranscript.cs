namespace Relativity.Import.V1.Builders.Documents
{
	/// <summary>
	/// Both options continue at the file size step.
	/// </summary>
	public interface IWithTranscript
	{
		/// <summary>
		/// Maps import to transcript from extracted text from document's load file
		/// </summary>
		IWithFileSize WithTranscript();

		/// <summary>
		/// Skips mapping import to transcript
		/// </summary>
		IWithFileSize WithoutTranscript();
	}
}
