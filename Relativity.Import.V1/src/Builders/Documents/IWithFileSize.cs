namespace Relativity.Import.V1.Builders.Documents
{
	/// <summary>
	/// Last step after transcript; both options return the final builder.
	/// </summary>
	public interface IWithFileSize
	{
		/// <summary>
		/// Maps import for file size from document load file's column with given index
		/// </summary>
		/// <param name="fileSizeColumnIndex">Column index in the document's load file for column containing file sizes</param>
		IFinalInnerBuilder WithFileSizeDefinedInColumn(int fileSizeColumnIndex);

		/// <summary>
		/// Skips mapping import to file size
		/// </summary>
		IFinalInnerBuilder WithoutFileSize();
	}
}
