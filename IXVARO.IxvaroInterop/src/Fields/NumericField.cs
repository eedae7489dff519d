/*
 * Nullable integer field whose validation accepts every value, including negatives and null.
 */
namespace IXVARO.IxvaroInterop.Fields
{
	public class NumericField : Field<int?>
	{
		public NumericField(FieldDefinition definition)
			: base(definition, FieldType.Numeric)
		{
		}

		protected override void Validate(int? value)
		{
		}
	}
}
