namespace Relativity.Import.V1.Builders.Documents
{
	/// <summary>
	/// Natives need a file path column, so there is no option here to skip it.
	/// </summary>
	public interface IWithFilePaths
	{
		/// <summary>
		/// Maps import for images from document load file's column with given index
		/// </summary>
		/// <param name="columnIndex">Column index in the document's load file for column containing file paths</param>
		IWithFileNames WithFilePathDefinedInColumn(int columnIndex);
	}
}
