/*
 * Nullable integer field for lookup ids. Null, zero and positive values pass, while a negative
 * value such as -1 throws.
 */
using System;

namespace IXVARO.IxvaroInterop.Fields
{
	public class LookupField : Field<int?>
	{
		public LookupField(FieldDefinition definition)
			: base(definition, FieldType.Lookup)
		{
		}

		protected override void Validate(int? value)
		{
			if (value.HasValue && value < 0)
			{
				throw new ArgumentOutOfRangeException($"Lookup value for [{Definition.Name}] must be a non-negative integer.\r\nValue: {value}");
			}
		}
	}
}
