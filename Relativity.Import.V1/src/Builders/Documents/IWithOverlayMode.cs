using System;

namespace Relativity.Import.V1.Builders.Documents
{
	/// <summary>
	/// First documents step; only the modes that update existing items ask for a key field.
	/// </summary>
	public interface IWithOverlayMode
	{
		/// <summary>
		/// Configures import overlay mode to append, i.e. create only new artifacts
		/// </summary>
		IWithNatives WithAppendMode();

		/// <summary>
		/// Configures import overlay mode to append and overlay, i.e. create new documents and update existing ones
		/// </summary>
		/// <param name="nestedBuilderAction">Builder to configure key field</param>
		IWithNatives WithAppendOverlayMode(Func<IWithKeyField, IFinalInnerBuilder> nestedBuilderAction);
		
		/// <summary>
		/// Configures import overlay mode to overlay, i.e. update existing documents
		/// </summary>
		/// <param name="nestedBuilderAction">Builder to configure key field</param>
		IWithNatives WithOverlayMode(Func<IWithKeyField, IFinalInnerBuilder> nestedBuilderAction);
	}
}
