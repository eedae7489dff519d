/*
 * Custom formatter for TimeSpan values with three codes: HMS, HM and TS. String.Format routes here
 * when this object is passed as the provider, because GetFormat returns itself for
 * ICustomFormatter. Other formats or argument types fall back to the argument's own formatting.
 */
using System;

namespace IXVARO.Eda.Util
{
	public class TimeSpanFormatProvider : IFormatProvider, ICustomFormatter
	{
		private const string HoursMinsSecsFormat = "HMS";
		private const string HoursMinsFormat = "HM";
		private const string TimeSpanFormat = "TS";

		public string Format(string format, object arg, IFormatProvider formatProvider)
		{
			// The codes are tested as prefixes, while the switch below needs an exact match. A
			// format such as HMS2 passes this test and then yields an empty string.
			if (String.IsNullOrWhiteSpace(format) || !(format.StartsWith(HoursMinsSecsFormat, StringComparison.OrdinalIgnoreCase) || format.StartsWith(HoursMinsFormat, StringComparison.OrdinalIgnoreCase) || format.StartsWith(TimeSpanFormat, StringComparison.OrdinalIgnoreCase)))
				return DefaultFormat(format, arg, formatProvider);

			if (!(arg is TimeSpan))
				return DefaultFormat(format, arg, formatProvider);

			TimeSpan timeSpan;
			try {
				timeSpan = (TimeSpan)arg;
			} catch (InvalidCastException) {
				return DefaultFormat(format, arg, formatProvider);
			}

			// Days are folded into hours, so 1 day 2 h 5 min becomes 26 hours: HMS gives 26hrs,
			// 5mins, 0secs and TS gives 26:05.
			var hour = (timeSpan.Days * 24) + timeSpan.Hours;
			String formattedTimeSpan;
			switch (format.ToUpper()) {
				case HoursMinsSecsFormat:
					formattedTimeSpan = String.Format("{0:N0}hrs, {1}mins, {2}secs", (timeSpan.Days * 24) + timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
					break;
				case HoursMinsFormat:
					// The hours part is left out when zero, and under one whole minute prints "< 1
					// min". So 2 h 0 min gives 2 hrs, < 1 min.
					formattedTimeSpan = String.Format("{0}{1}", hour > 0 ? String.Format("{0:N0} hrs, ", hour) : String.Empty, timeSpan.Minutes > 0 ? String.Format("{0} mins", timeSpan.Minutes) : "< 1 min");
					break;
				case TimeSpanFormat:
					if (hour > 0 || timeSpan.Minutes > 0) {
						formattedTimeSpan = String.Format("{0:D2}:{1:D2}", hour, timeSpan.Minutes);
					} else {
						formattedTimeSpan = "< 1 min";
					}
					break;
				default:
					formattedTimeSpan = string.Empty;
					break;
			}
			return formattedTimeSpan;
		}

		public object GetFormat(Type formatType)
		{
			if (formatType == typeof(ICustomFormatter))
				return this;
			else
				return null;
		}

		private static String DefaultFormat(String format, Object arg, IFormatProvider formatProvider)
		{
			var formattable = arg as IFormattable;
			if (formattable != null)
				return formattable.ToString(format, formatProvider);
			
			return arg?.ToString() ?? String.Empty;
		}
	}
}
