/*
 * Turns field definitions into concrete field objects by their FieldType, choosing one field class
 * per type. Definitions marked unsupported are skipped. AutoIncrement and any unknown type throw
 * ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.IxvaroInterop.Fields
{
	public class CoreFieldFactory : IFieldFactory
	{
		internal IFieldsTableField CreateField( FieldDefinition definition )
		{
			switch ( definition.Type )
			{
				case FieldType.Text:
					// Text definitions flagged as extended become ExtendedPropertyField, which
					// requires IsExtended. All other Text definitions become TextField.
					return definition.IsExtended ? (IFieldsTableField)new ExtendedPropertyField( definition ) : new TextField( definition );
				case FieldType.AutoIncrement:
					// This is reached only for definitions that IsSupported let through, so an
					// AutoIncrement definition marked supported throws here.
					throw new ArgumentOutOfRangeException( nameof(definition), "Field type is not supported" );
				case FieldType.List:
					return new ListField( definition );
				case FieldType.Tag:
					return new TagField( definition );
				case FieldType.AnsiText:
					return new AnsiTextField( definition );
				case FieldType.Lookup:
					return new LookupField( definition );
				case FieldType.BigInt:
					return new BigIntField( definition );
				case FieldType.TinyInt:
					return new TinyIntField( definition );
				case FieldType.Numeric:
					return new NumericField( definition );
				case FieldType.Date:
					return new DateField( definition );
				case FieldType.Memo:
					return new MemoField( definition );
				case FieldType.AnsiMemo:
					return new AnsiMemoField( definition );
				default:
					throw new ArgumentOutOfRangeException( $@"Could not create field for definition of type: {definition.Type.ToString()}. " +
						@"Field type is not supported." );
			}
		}

		public IEnumerable<IField> BuildFields( IEnumerable<FieldDefinition> fieldDefinitions )
		{
			// The query is lazy: fields are created, and exceptions for unsupported types are
			// thrown, only when the result is enumerated, and again on each new enumeration.
			return fieldDefinitions.Where( x => x.IsSupported ).Select( CreateField );
		}
	}
}
