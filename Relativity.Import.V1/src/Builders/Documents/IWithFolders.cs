using System;
using Relativity.Import.V1.Models.Settings;

namespace Relativity.Import.V1.Builders.Documents
{
	/// <summary>
	/// Final documents step; both options return the finished ImportDocumentSettings.
	/// </summary>
	public interface IWithFolders
	{	
		/// <summary>
		/// Maps documents to folders defined in document's load file
		/// </summary>
		/// <param name="nestedBuilderAction">Nested builder to configure folders mappings</param>
		ImportDocumentSettings WithFolders(Func<IWithRootFolder, IFinalInnerBuilder> nestedBuilderAction);

		/// <summary>
		/// Skips mapping of folders from document's load file
		/// </summary>
		ImportDocumentSettings WithoutFolders();
	}
}
