/*
 * Text field holding strings, limited to the definition's length, or to 255 characters when that
 * length is zero or less.
 */
using System;

namespace IXVARO.IxvaroInterop.Fields
{
	public class TextField : Field<string>
	{
		public TextField(FieldDefinition definition)
			: base(definition, FieldType.Text)
		{
		}

		protected override void Validate(string value)
		{
			// With Length 50, a 51-character value throws; with Length 0, up to 255 characters
			// pass. Null always passes.
			if (value != null && value.Length > ((Definition.Length > 0) ? Definition.Length : 255))
			{
				throw new ArgumentException($"The supplied value for [{Definition.Name}] exceeds the allowable limit of [{Definition.Length}] characters.\r\nValue: {value}");
			}
		}
	}
}
