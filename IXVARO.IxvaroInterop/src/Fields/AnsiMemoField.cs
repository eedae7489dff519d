/*
 * Checks that a memo string survives a round trip through Globals.EncodingDefault unchanged, and
 * rejects any value with characters that would be altered. Unlike AnsiTextField, it sets no length
 * limit.
 */
using System;
using System.Runtime.CompilerServices;
using IXVARO.EdaCommon;

#pragma warning disable 1591

namespace IXVARO.IxvaroInterop.Fields
{
    public class AnsiMemoField : Field<string>
    {
        public AnsiMemoField( FieldDefinition definition )
            : base( definition, FieldType.AnsiMemo )
        {
        }

        protected override void Validate( string value )
        {
            // Null and empty strings skip the encoding check and are always accepted.
            if ( string.IsNullOrEmpty( value ) )
            {
                return;
            }

            // The value is encoded and decoded again. Any character the encoding cannot represent
            // comes back different, so the comparison fails.
            if ( Globals.EncodingDefault.GetString( Globals.EncodingDefault.GetBytes( value ) ) != value )
            {
                throw new ArgumentException( $"AnsiMemo fields only support ANSI text. The supplied value for [{Definition.Name}] contains non-ANSI characters." + @"
Value: " + value );
            }
        }
    }
}
