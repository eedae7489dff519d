/*
 * Joins a date field and a text time field into one DateTime? value. Reads rebuild the value from
 * both parts each time. Writes split the value into a midnight date and an "HH:mm:ss" string. Its
 * own change flag is kept apart from the two inner fields.
 */
using System;

#pragma warning disable 1591

namespace IXVARO.IxvaroInterop.Fields
{
	public class DateTimeField
	{
		private const int MinSqlYear = 1753;
		/// <summary>
		/// IsModified reports this tracker only, not the date or time fields.
		/// </summary>
		private readonly UpdateTrackingReference<DateTime?> _value = new UpdateTrackingReference<DateTime?>();
		private readonly DateField _dateField;
		private readonly TextField _timeField;

	    
	    /// <summary>
	    /// Creates a new instance of DateTimeField
	    /// </summary>
	    public DateTimeField()
	    {
	        // This constructor makes stand-alone inner fields from new definitions of the matching
	        // types, so they pass the type checks in Field.
	        _dateField = new DateField(new FieldDefinition("Date", FieldType.Date, 0, false, "", ""));
	        _timeField = new TextField(new FieldDefinition("Time", FieldType.Text, 0, false, "", ""));
	    }

	    public DateTimeField(DateField dateField, TextField timeField)
		{
			if (dateField == null)
				throw new ArgumentNullException(nameof(dateField));

			if (timeField == null)
				throw new ArgumentNullException(nameof(timeField));

			_dateField = dateField;
			_timeField = timeField;
		}

		public DateTime? DateValue => _dateField.Value;

		public bool IsModified => _value.IsModified;

		public string TimeValue => _timeField.Value;

		public DateTime? Value
		{
			get
			{
				// Date and time are read fresh on each get. A time text of "13:45:10" parses to
				// 13h45m10s and is added to the date's midnight.
				if ( _dateField.Value == null && _timeField.Value == null )
					_value.Value = null;
				else if ( _timeField.Value == null )
					_value.Value = _dateField.Value;
				else
					_value.Value = _dateField.Value.Value.Add( TimeSpan.Parse( _timeField.Value ) );

				return _value.Value;
			}
			set
			{
				// Validation runs first, so a year below 1753 throws before either part or the
				// tracker is changed.
				Validate( value );

				_value.Value = value;

				if ( value == null )
				{
					_dateField.Value = null;
					_timeField.Value = null;
				}
				else
				{
					// Only year, month and day are kept. The time of day goes to the text field,
					// with fractional seconds dropped, so 14:05:09.750 is stored as "14:05:09".
					_dateField.Value = new DateTime( value.Value.Year, value.Value.Month, value.Value.Day );
					_timeField.Value = value.Value.ToString( @"HH:mm:ss" );
				}
			}
		}

		private static void Validate( DateTime? value )
		{
			if (value != null)
			{
				if (value.Value.Year < MinSqlYear)
				{
					throw new ArgumentException(string.Format(@"DateTime fields only support year values greater than or equal to {0}. The supplied value is not allowed.", MinSqlYear), value.Value.ToString("G"));
				}
			}
		}
	}
}
