namespace Relativity.Import.V1.Builders.Documents
{
	/// <summary>
	/// Document key field step; the key field leads on to the multi-value overlay behaviour.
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
