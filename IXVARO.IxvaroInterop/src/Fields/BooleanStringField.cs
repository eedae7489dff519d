/*
 * Presents a text field as a nullable boolean by mapping true and false to two given strings,
 * while the wrapped TextField keeps the actual storage and modification state. Reads and writes
 * both go through the wrapped field.
 */
using System;
using System.Collections.Generic;

namespace IXVARO.IxvaroInterop.Fields
{
	public class BooleanStringField : IField<bool?>, ICompositeField
	{
		private readonly TextField _boolField;
		private readonly string _falseValue;
		private readonly string _trueValue;

		public BooleanStringField( TextField boolField, string trueValue, string falseValue )
		{
			_boolField = boolField;
			_trueValue = trueValue;
			_falseValue = falseValue;
		}

		public bool IsModified => _boolField.IsModified;

		public string Name => _boolField.Name;

		object IField.Value
		{
			get { return Value; }
			set
			{
				// Only null or a boxed bool is accepted. Any other type throws instead of being
				// converted.
				if ( value == null || value is bool )
				{
					Value = ( bool? )value;
				}
				else
				{
					throw new ArgumentException( $"Cannot accept value of type \"{value.GetType().Name}\". {GetType().Name} only accepts boolean values." );
				}
			}
		}

		public bool? Value
		{
			get
			{
				if ( _boolField.Value == null )
				{
					return null;
				}

				// The comparison ignores case and looks only at the true string. With "Y"/"N",
				// both "y" and "Y" read as true, and "N", "X" or an empty string all read as
				// false.
				return _boolField.Value.Equals( _trueValue, StringComparison.InvariantCultureIgnoreCase );
			}
			set
			{
				if ( value == null )
				{
					_boolField.Value = null;
				}
				else
				{
					// Writes go through the TextField's own Value setter, so its validation and
					// change tracking still apply.
					_boolField.Value = ( value.Value ) ? _trueValue : _falseValue;
				}
			}
		}

		/// <summary>
		/// Returns the raw stored text, such as "Y", not the boolean.
		/// </summary>
		public override string ToString()
		{
			return _boolField.Value;
		}


		public IList<IField> WrappedFields => new IField[]
		{
			_boolField
		};

	}
}
