using System;
using Relativity.Import.V1.Builders.Documents;

namespace Relativity.Import.V1.Builders.Rdos
{
	/// <summary>
	/// First RDO step; the modes that overlay ask for a key field before field mapping.
	/// </summary>
	public interface IWithOverlayMode
	{
		/// <summary>
		/// Configures import overlay mode to append, i.e. create only new artifacts
		/// </summary>
		IWithFields WithAppendMode();

		/// <summary>
		/// Configures import overlay mode to append and overlay, i.e. create new documents and update existing ones
		/// </summary>
		/// <param name="nestedBuilderAction">Builder to configure key field</param>
		IWithFields WithAppendOverlayMode(Func<IWithKeyField, IFinalInnerBuilder> nestedBuilderAction);
		
		/// <summary>
		/// Configures import overlay mode to overlay, i.e. update existing RDO
		/// </summary>
		/// <param name="nestedBuilderAction">Builder to configure key field</param>
		IWithFields WithOverlayMode(Func<IWithKeyField, IFinalInnerBuilder> nestedBuilderAction);
	}
}
