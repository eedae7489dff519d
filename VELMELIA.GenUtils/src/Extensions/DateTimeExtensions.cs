/*
 * Treats two DateTime values as equal when they are under one second apart, and measures seconds
 * elapsed up to now in UTC.
 */
using System;

namespace VELMELIA.GenUtils.Extensions
{
    public static class DateTimeExtensions
    {
        public static bool EqualsInSeconds(this DateTime d1, DateTime d2)
        {
            return Math.Abs((d1 - d2).TotalSeconds) < 1;
        }

        public static double SecondsUntilUtcNow(this DateTime timeInPast) => (DateTime.UtcNow - timeInPast).TotalSeconds;
    }
}
