using System;

namespace Relativity.Import.V1.Builders.Documents
{ 
	/// <summary>
	/// Both root folder choices continue through the same IWithFolderPath step.
	/// </summary>
	public interface IWithRootFolder
	{
		/// <summary>
		/// Configures import to use workspace's root folder
		/// </summary>
		/// <param name="nestedBuilderAction">Builder to configure folder mapping</param>
		IFinalInnerBuilder WithDefaultRootFolder(Func<IWithFolderPath, IFinalInnerBuilder> nestedBuilderAction);
		
		/// <summary>
		/// Configures root folder with specific root folder ID
		/// </summary>
		/// <param name="rootFolderID">Folder artifact ID of root folder under which documents will be imported</param>
		/// <param name="nestedBuilderAction">Builder to configure folder mapping</param>
		IFinalInnerBuilder WithRootFolderID(int rootFolderID, Func<IWithFolderPath, IFinalInnerBuilder> nestedBuilderAction);
	}
}
