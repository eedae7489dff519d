using Relativity.Import.V1.Builders.Documents;
using Relativity.Import.V1.Models.Settings;

namespace Relativity.Import.V1.Builders.Rdos
{
	/// <summary>
	/// Duplicate of the documents interface, though the RDO key field step returns the documents
	/// one.
	/// </summary>
	public interface IWithMultiFieldOverlayBehaviour
	{		
		/// <summary>
		/// Configures overlay behaviour to none
		/// </summary>
		IFinalInnerBuilder WithoutMultiFieldOverlayBehaviour();
		
		/// <summary>
		/// Configures overlay behaviour to defaults
		/// </summary>
		IFinalInnerBuilder WithDefaultMultiFieldOverlayBehaviour();

		/// <summary>
		/// Configures overlay behaviour to given overlay type
		/// </summary>
		/// <param name="multiFieldOverlayBehaviour">Type of multi value field overlay behaviour</param>
		IFinalInnerBuilder WithMultiFieldOverlayBehaviour(MultiFieldOverlayBehaviour multiFieldOverlayBehaviour);
	}
}
