/*
 * Stores nullable dates and rejects any non-null value whose year is below 1753. Null is always
 * accepted.
 */
using System;
using System.Runtime.CompilerServices;

#pragma warning disable 1591

namespace IXVARO.IxvaroInterop.Fields
{
    public class DateField : Field<DateTime?>
    {
        private const int MinSqlYear = 1753;

        public DateField( FieldDefinition definition )
            : base( definition, FieldType.Date )
        {
        }

        protected override void Validate( DateTime? value )
        {
            if ( value == null )
            {
                return;
            }

	        if (value.Value.Year < MinSqlYear)
	        {
				// The exception is thrown before the base Field stores anything, so the previous
				// value stays in place.
				throw new ArgumentException( $@"Date fields only support year values greater than or equal to [{MinSqlYear}]. The supplied value for [{Definition.Name}] is not allowed.
Value: {value.Value:G}" );
			}
        }
    }
}
