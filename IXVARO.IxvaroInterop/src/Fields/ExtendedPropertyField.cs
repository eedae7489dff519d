/*
 * A Text-typed field that accepts any string value but can only be built from definitions flagged
 * as extended.
 */
using System;

#pragma warning disable 1591

namespace IXVARO.IxvaroInterop.Fields
{
    public class ExtendedPropertyField : Field<string>
    {
        public ExtendedPropertyField( FieldDefinition definition )
            : base( definition, FieldType.Text )
        {
            // This check runs after the base constructor has already required FieldType.Text.
            if ( !definition.IsExtended )
            {
                throw new ArgumentException( $@"{nameof(ExtendedPropertyField)} can only be instantiated with extended property field definitions", nameof(definition) );
            }
        }

        protected override void Validate( string value )
        {
        }

	}
}
