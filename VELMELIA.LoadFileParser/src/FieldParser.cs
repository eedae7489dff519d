using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VELMELIA.LoadFileParser.DataObjects;
using VELMELIA.Logging;

namespace VELMELIA.LoadFileParser;

/// <summary>
/// Performs parsing of raw field data from data lines.
/// </summary>
internal static class FieldParser
{
	/// <summary>
	/// The list of false values for boolean type.
	/// </summary>
	private static readonly List<string> BooleanFalseValues = new() { "0", "n", "no", "false" };

	/// <summary>
	/// The list of true values for boolean type.
	/// </summary>
	private static readonly List<string> BooleanTrueValues = new() { "1", "y", "yes", "true" };

	/// <summary>
	/// Parses the specified <see cref="string"/> value into its specific <see cref="DataTypes"/> equivalent, returning the data
	/// in a new <see cref="DatFileFieldData"/> instance.
	/// </summary>
	/// <param name="fieldStringValue">The <see cref="string"/> value to parse.</param>
	/// <param name="dateFormat">The date format as specified in the CO DATEFORMAT clause.</param>
	/// <param name="timeFormat">The time format as specified in the CO TIMEFORMAT clause.</param>
	/// <returns>The <see cref="DatFileFieldData"/> instance that holds the parsed data.</returns>
	public static DatFileFieldData ParseField(this string fieldStringValue, string dateFormat, string timeFormat)
	{
		if (string.IsNullOrEmpty(fieldStringValue))
		{
			// Empty input gives a default instance, whose type and length come from
			// DatFileFieldData's defaults.
			return new DatFileFieldData();
		}

		var length = fieldStringValue.Length;
		dynamic fieldValue = string.Empty;
		var fieldType = DataTypes.Unknown;
		var allowedDateFormats = dateFormat.GetActualDateFormats();

		// Each date format is joined to the time format with one space, e.g. "MM/dd/yyyy HH:mm".
		var dateTimeFormats = allowedDateFormats
			.Select(d => $"{d} {timeFormat}");

		try
		{
			// Parsing uses the current culture, so the same file can type differently on machines
			// with other culture settings.
			if (DateTime.TryParseExact(fieldStringValue, dateTimeFormats.ToArray(), CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out var result))
			{
				fieldType = DataTypes.DateTime;
				fieldValue = fieldStringValue;
				fieldStringValue = result.ToString(CultureInfo.InvariantCulture);
			}
			else if (DateTime.TryParseExact(fieldStringValue, allowedDateFormats.ToArray(), CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out result))
			{
				fieldType = DataTypes.Date;
				fieldValue = fieldStringValue;
				fieldStringValue = result.ToString(CultureInfo.InvariantCulture);
			}
			else if (DateTime.TryParseExact(fieldStringValue, timeFormat, CultureInfo.CurrentCulture,
			                                DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowLeadingWhite |
			                                DateTimeStyles.AllowTrailingWhite | DateTimeStyles.NoCurrentDateDefault, out result))
			{
				fieldType = DataTypes.Time;
				fieldValue = fieldStringValue;
				fieldStringValue = result.ToString(CultureInfo.InvariantCulture);
			}
			else if (long.TryParse(fieldStringValue, out var longResult))
			{
				fieldType = DataTypes.Integer;
				fieldValue = longResult;
			}
			else if (double.TryParse(fieldStringValue, out var doubleResult))
			{
				fieldType = DataTypes.Double;
				fieldValue = doubleResult;
			}
			else
			{
				fieldType = DataTypes.String;
				fieldValue = fieldStringValue;
			}
		}
		catch (Exception ex)
		{
			Log.Warning($"Unable to parse value '{fieldStringValue}'. Exception: {ex.ToLogMessage()}");
			// A failed parse sets length to zero so the round-trip check below does not turn the
			// value into a string.
			length = 0;
		}

		// Numbers whose formatted form is shorter than the input keep the raw text; "007" parses
		// to 7, so the three-character field stays a string and keeps its leading zeros.
		if ((fieldType is DataTypes.Integer or DataTypes.Double) && length > fieldValue.ToString().Length)
		{
			fieldType = DataTypes.String;
			fieldValue = fieldStringValue;
		}

		return new DatFileFieldData
		{
			DataType = fieldType,
			Value = fieldValue,
			ValueString = fieldStringValue,
			Length = length
		};
	}

	/// <summary>
	/// Gets the list of possible date formats based upon the format as parsed from the CO FIELD DATEFORMAT parameter.
	/// </summary>
	/// <param name="dateFormatParameter">The string to evaluate.</param>
	/// <returns>A list of possible date formats the input value maps to.</returns>
	private static IReadOnlyCollection<string> GetActualDateFormats(this string dateFormatParameter)
	{
		// Only these three named formats expand to variants; any other is used as given with D and
		// Y lowered to .NET's d and y.
		return dateFormatParameter switch
		{
			"MM/DD/YYYY" => new List<string>
			{
				"MM/dd/yyyy",
				"M/dd/yyyy",
				"MM/dd/yy",
				"M/dd/yy"
			},
			"DD/MM/YYYY" => new List<string>
			{
				"dd/MM/yyyy",
				"d/MM/yyyy",
				"dd/MM/yy",
				"d/MM/yy"
			},
			"YYYYMMDD" => new List<string> { "yyyyMMdd", "yyMMdd" },
			_ => new List<string> { dateFormatParameter.Replace('D', 'd').Replace('Y', 'y') }
		};
	}
}
