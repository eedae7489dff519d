using System;

namespace IXVARO.Licensing
{
	internal static class DateTimeExtensions
	{
		/// <summary>
		/// Gets the last instant of the day represented by a <see cref="DateTime"/>.
		/// </summary>
		public static DateTime EndOfDay(this DateTime date)
		{
			// Truncates to milliseconds, so ticks past 23:59:59.999 are lost; comparisons against
			// this value may therefore miss the final sub-millisecond.
			return new DateTime(date.Year, date.Month, date.Day, 23, 59, 59, 999);
		}
	}
}
