/*
 * Checks ANSI text values in two steps: first a length limit taken from the field definition, then
 * a round trip through Globals.EncodingDefault that rejects characters the encoding cannot keep.
 */
using System;
using IXVARO.EdaCommon;

#pragma warning disable 1591

namespace IXVARO.IxvaroInterop.Fields
{
    public class AnsiTextField : Field<string>
    {
        public AnsiTextField( FieldDefinition definition )
            : base( definition, FieldType.AnsiText )
        {
        }

        protected override void Validate( string value )
        {
            // Only null skips the checks. An empty string passes both of them anyway.
            if ( value == null )
            {
                return;
            }

            // A definition length of zero or less falls back to 255. For example, Length 0 rejects
            // a 256-character value, while Length 10 rejects an 11-character value.
            if ( value.Length > ( Definition.Length > 0 ? Definition.Length : 255 ) )
            {
                throw new ArgumentException( $@"The supplied value for [{Definition.Name}] exceeds the allowable limit of [{Definition.Length}] characters.
                    Value: {value}" );
            }

            // Runs only after the length check passes, so an overlong value is reported for its
            // length even if it also has non-ANSI characters.
            if ( Globals.EncodingDefault.GetString( Globals.EncodingDefault.GetBytes( value ) ) != value )
            {
                throw new ArgumentException( $"AnsiText fields only support ANSI text. The supplied value for [{Definition.Name}] contains non-ANSI characters." + @"
Value: " + value );
            }
        }
    }
}
