using System.Collections.Generic;

namespace IXVARO.IxvaroInterop.Fields
{
	/// <summary>
	/// Factory class for creating fields to be added to the field collection.
	/// </summary>
	public interface IFieldFactory
	{
		/// <summary>
		/// Turns field definitions into the field objects used in a field collection.
		/// </summary>
		IEnumerable<IField> BuildFields(IEnumerable<FieldDefinition> fieldDefinitions);
	}
}
