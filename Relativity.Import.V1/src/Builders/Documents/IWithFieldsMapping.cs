using System;

namespace Relativity.Import.V1.Builders.Documents
{
	/// <summary>
	/// Reached after images; both options continue at the folders step.
	/// </summary>
	public interface IWithFieldsMapping
	{
		/// <summary>
		/// Maps document's load file fields to specified field
		/// </summary>
		/// <param name="nestedBuilderAction">Nested builder to configure fields mapping</param>
		IWithFolders WithFieldsMapped(Action<IWithField> nestedBuilderAction);
		
		/// <summary>
		/// Skips mapping document's load file fields
		/// </summary>
		IWithFolders WithoutFieldsMapped();
	}
}
