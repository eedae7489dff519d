using System;

namespace Relativity.Import.V1.Builders.Documents
{
	/// <summary>
	/// Each method returns IWithField, so mappings chain for any number of columns inside the
	/// WithFieldsMapped action.
	/// </summary>
	public interface IWithField
	{
		/// <summary>
		/// Maps given index of document from document load file to field with artifact name
		/// </summary>
		/// <param name="columnIndex">Column index in the document load file</param>
		/// <param name="field">Field artifact name</param>
		/// <returns>Next interaction with Import API</returns>
		IWithField WithField(int columnIndex, string field);
		
		/// <summary>
		/// Maps given index of document from document load file to field with DOCUMENT_ID
		/// </summary>
		/// <param name="columnIndex">Column index in the document load file</param>
		/// <param name="field">Field artifact name</param>
		/// <returns>Next interaction with Import API</returns>
		IWithField WithObjectFieldContainingArtifactID(int columnIndex, string field);

		/// <summary>
		/// Maps given index of document from document load file to field with full text file path
		/// </summary>
		/// <param name="columnIndex">Column index in the document load file</param>
		/// <param name="field">Field artifact name</param>
		/// <param name="nestedBuilderAction">Nested builder to configure settings for containing file paths</param>
		/// <returns>Next interaction with Import API</returns>
		IWithField WithLongTextFieldContainingFilePath(int columnIndex, string field, Func<IWithFileEncoding, IFinalInnerBuilder> nestedBuilderAction);
		
		/// <summary>
		/// Maps given index of document from document load file to field with extracted text
		/// </summary>
		/// <param name="columnIndex">Column index in the document load file</param>
		/// <param name="nestedBuilderAction">Nested builder settings for extracted text</param>
		/// <returns>Next interaction with Import API</returns>
		IWithField WithExtractedTextField(int columnIndex, Func<IWithContainsFilePaths, IFinalInnerBuilder> nestedBuilderAction);
	}
}
