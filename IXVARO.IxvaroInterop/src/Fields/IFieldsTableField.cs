namespace IXVARO.IxvaroInterop.Fields
{
	/// <summary>
	/// Intended for internal library use
	/// </summary>
	internal interface IFieldsTableField : IFieldInternal
	{
		/// <summary>
		/// Immutable field definition object describing this field
		/// </summary>
		FieldDefinition Definition { get; }
	}
}
