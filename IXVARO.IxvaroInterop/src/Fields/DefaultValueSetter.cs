/*
 * Decorates another field factory and gives three named fields fixed starting values as the fields
 * are enumerated. Other fields are passed on untouched.
 */
using System.Collections.Generic;

namespace IXVARO.IxvaroInterop.Fields
{
	internal class DefaultValueSetter : IFieldFactory
	{
		private readonly IFieldFactory _base;

		public DefaultValueSetter( IFieldFactory @base )
		{
			_base = @base;
		}

		public IEnumerable<IField> BuildFields( IEnumerable<FieldDefinition> fieldDefinitions )
		{
			// The iterator is lazy, so the defaults are applied again on each enumeration of the
			// result.
			foreach ( IField field in _base.BuildFields( fieldDefinitions ) )
			{
				SetDefaultValue( field );
				yield return field;
			}
		}

		private static void SetDefaultValue( IField field )
		{
			switch ( field.Name )
			{
				case "OcrStatus":
					field.Value = "N";
					break;
				case "NativeFile":
					field.Value = string.Empty;
					break;
				case "_DocCat":
					// The boxed int goes through IField.Value, so it is accepted only if the field
					// takes int values.
					field.Value = 0;
					break;
			}
		}
	}
}
