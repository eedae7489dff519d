using System;

namespace Relativity.Import.V1.Builders.Documents
{
	/// <summary>
	/// Reached after the overlay mode; both options continue at images.
	/// </summary>
	public interface IWithNatives
	{
		/// <summary>
		/// Maps document's natives
		/// </summary>
		/// <param name="nestedBuilderAction">Builder action to configure natives</param>
		IWithImages WithNatives(Func<IWithFilePaths, IFinalInnerBuilder> nestedBuilderAction);
		
		/// <summary>
		/// Skips import of document's natives
		/// </summary>
		IWithImages WithoutNatives();
	}
}
