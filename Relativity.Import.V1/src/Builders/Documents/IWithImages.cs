using System;

namespace Relativity.Import.V1.Builders.Documents
{
	/// <summary>
	/// Reached after natives; both options continue at fields mapping.
	/// </summary>
	public interface IWithImages
	{
		/// <summary>
		/// Maps document's images
		/// </summary>
		/// <param name="nestedBuilderAction">Builder action to configure images</param>
		IWithFieldsMapping WithImages(Func<IWithPageNumbering, IFinalInnerBuilder> nestedBuilderAction);
		
		/// <summary>
		/// Skips import of document's images
		/// </summary>
		IWithFieldsMapping WithoutImages();
	}
}
