/*
 * Converts a UTC time, given as text or as a DateTime, into a named system time zone without ever
 * throwing.
 */
using System;

namespace IxvaroMetadataLib.Extensions
{
    public static class Extensions
    {
        public static DateTime ToTargetTimeZone(this string propTime, string targetTimeZone)
        {
            DateTime retTime = DateTime.MinValue;

            try
            {
                // A failed parse leaves retTime at DateTime.MinValue, and that value still goes on
                // to conversion.
                DateTime.TryParse(propTime, out retTime);

                TimeZoneInfo tzi = TimeZoneInfo.FindSystemTimeZoneById(targetTimeZone);
                // An unknown zone id throws inside the try, so the parsed value is returned
                // unconverted.
                retTime = TimeZoneInfo.ConvertTimeFromUtc(retTime, tzi);
            }
            catch { }

            return retTime;
        }

        public static DateTime ToTargetTimeZone(this DateTime propTime, string targetTimeZone)
        {
            DateTime retTime = DateTime.MinValue;

            try
            {
                retTime = propTime;
                TimeZoneInfo tzi = TimeZoneInfo.FindSystemTimeZoneById(targetTimeZone);
                // On failure the input comes back unchanged, because retTime already holds it.
                retTime = TimeZoneInfo.ConvertTimeFromUtc(retTime, tzi);
            }
            catch { }

            return retTime;
        }

    }
}
