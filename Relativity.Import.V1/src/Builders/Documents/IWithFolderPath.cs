namespace Relativity.Import.V1.Builders.Documents
{
	/// <summary>
	/// Innermost folder step; choosing the root folder and choosing a path column are alternatives.
	/// </summary>
	public interface IWithFolderPath
	{
        /// <summary>
        /// Maps import of documents to place all documents in root folder
        /// </summary>
        IFinalInnerBuilder WithAllDocumentsInRootFolder();
		///<summary>
		/// Maps import of documents to a specific folder provided in the import file at the specified column index
		///</summary>
		///<param name="columnIndex">Column index in the document's load file for column containing folder path = folder where documents should be imported to</param>
		IFinalInnerBuilder WithFolderPathDefinedInColumn(int columnIndex);
	}
}
