namespace Relativity.Import.V1.Builders.Rdos
{
	/// <summary>
	/// RDO field mapping; like the documents version it chains for any number of columns.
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
		/// Map given column index in load file to object field that represents id of another object
		/// </summary>
		/// <param name="columnIndex">Column index in the document load file</param>
		/// <param name="field">Field artifact name</param>
		/// <returns>Next interaction with Import API</returns>
		IWithField WithObjectFieldContainsID(int columnIndex, string field);

		/// <summary>
		/// Map given column index in load file to field that represents a file
		/// </summary>
		/// <param name="columnIndex">Column index in the document load file</param>
		/// <param name="field">Field artifact name</param>
		/// <returns>Next interaction with Import API</returns>
		IWithField WithFileField(int columnIndex, string field);
	}
}
