using Relativity.Import.V1.Models.Settings;

namespace Relativity.Import.V1.Builders.Documents
{
	/// <summary>
	/// Together the three options cover the MultiFieldOverlayBehaviour values other than Unknown.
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
