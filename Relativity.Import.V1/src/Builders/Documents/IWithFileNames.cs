namespace Relativity.Import.V1.Builders.Documents
{
	/// <summary>
	/// Last step of the native file mapping; both options return the final builder.
	/// </summary>
	public interface IWithFileNames
	{
		/// <summary>
		/// Maps import to file names from document load file's column with given index
		/// </summary>
		/// <param name="columnIndex">Column index in the document's load file for column containing file names</param>
		IFinalInnerBuilder WithFileNameDefinedInColumn(int columnIndex);

		/// <summary>
		/// Skips mapping import to file names
		/// </summary>
		IFinalInnerBuilder WithoutFileNameColumn();
	}
}
