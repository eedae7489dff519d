/*
 * Yes/no field stored as bool?. Through the untyped IField interface it exposes the byte 1, the
 * byte 0 or null, and it accepts bytes or bools back.
 */
using System;

namespace IXVARO.IxvaroInterop.Fields
{
	public class TagField : Field<bool?>, IField
	{
		object IField.Value
		{
			get
			{
				if (!base.Value.HasValue)
				{
					return null;
				}
				return base.Value.Equals(true) ? ((byte)1) : ((byte)0);
			}
			set
			{
				if (value != null && !(value is byte) && !(value is bool))
				{
					throw new ArgumentException($"[{Definition.Name}] cannot accept value of type [{value.GetType().Name}]. [{GetType().Name}] only accepts boolean (1/0) values.\r\nValue: {value}");
				}
				if (value == null)
				{
					base.Value = null;
				}
				else if (value is byte)
				{
					// Only byte 1 means true; any other byte, such as 2, is stored as false.
					base.Value = (byte)value == 1;
				}
				else
				{
					base.Value = (bool)value;
				}
			}
		}

		public TagField(FieldDefinition definition)
			: base(definition, FieldType.Tag)
		{
		}

		protected override void Validate(bool? value)
		{
		}

		/// <summary>
		/// Compares against bools, bytes or other tags. An unset tag equals none of them, because
		/// null compared with true or false gives false.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is bool boolValue)
			{
				return base.Value == boolValue;
			}
			if (obj is byte byteValue)
			{
				return (byteValue == 1) == base.Value;
			}
			if (obj is TagField tagField)
			{
				return base.Value == tagField.Value;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
