using Relativity.Import.V1.Builders.Documents;

namespace Relativity.Import.V1.Builders.Rdos
{
	/// <summary>
	/// Same shape as the documents IWithKeyField and returns the shared documents overlay behaviour
	/// interface.
	/// </summary>
	public interface IWithKeyField
	{
		/// <summary>
		/// Configures overlay behaviour to default
		/// </summary>
		IWithMultiFieldOverlayBehaviour WithDefaultKeyField();
		
		/// <summary>
		/// Configures overlay behaviour with given key field
		/// </summary>
		/// <param name="keyField">Field to be used as identifier in overlay behaviour</param>
		IWithMultiFieldOverlayBehaviour WithKeyField(string keyField);
	}
}
