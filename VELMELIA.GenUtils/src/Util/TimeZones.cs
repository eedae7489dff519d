/*
 * Looks up system time zones by id, converts UTC times into a zone and returns zone display names,
 * falling back to UTC for blank or unknown ids. The static constructor loads the zone list once
 * into a dictionary, holding only UTC if loading fails or returns nothing, and primes a one-entry
 * cache. GetDisplayName and UtcToTimeZone share that TzCache instance and lock on it, and
 * UpdateTzCache refills it only when the requested id differs from the last one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELMELIA.GenUtils.Util
{
    public static class TimeZones
    {
        /// <summary>
        /// Holds the last requested id with its zone and display name; the same object serves as
        /// the lock.
        /// </summary>
        private static readonly TzCache TimezoneCache;

        static TimeZones()
        {
            TimezoneCache = new TzCache();
            IEnumerable<TimeZoneInfo> timeZoneCollection = Enumerable.Empty<TimeZoneInfo>();
            try
            {
                // A security or out-of-memory failure leaves the collection empty, so UTC alone is
                // added below.
                timeZoneCollection = TimeZoneInfo.GetSystemTimeZones();
            }
            catch (System.Security.SecurityException)
            {
            }
            catch (OutOfMemoryException)
            {
            }

            AllSupportedTimeZones = timeZoneCollection.ToDictionary(t => t.Id, t => t);

            TimeZoneInfo utc = TimeZoneInfo.Utc;

            if (!AllSupportedTimeZones.Any())
            {
                AllSupportedTimeZones.Add(utc.Id, utc);
            }
            Utc = AllSupportedTimeZones[utc.Id];
            // Primes the cache with UTC so that its fields are set before the first lookup.
            UpdateTzCache(Utc.Id);
        }

        public static IEnumerable<TimeZoneInfo> SupportedTimeZones => AllSupportedTimeZones.Values;
        private static readonly Dictionary<string, TimeZoneInfo> AllSupportedTimeZones;
        public static TimeZoneInfo Utc { get; }

        public static string GetDisplayName(string timeZoneId)
        {
            // The update and the read share one lock, so no other thread can replace the cache
            // between them.
            lock (TimezoneCache)
            {
                UpdateTzCache(timeZoneId);
                return TimezoneCache.DisplayName;
            }
        }

        public static TimeZoneInfo SupportedTimeZoneFromId(string timeZoneId)
        {
            // Null is mapped to the empty string, which is not a key, so null and unknown ids both
            // give Utc; id matching is case-sensitive.
            if (AllSupportedTimeZones.ContainsKey(timeZoneId ?? string.Empty))
            {
                return AllSupportedTimeZones[timeZoneId];
            }
            return Utc;
        }

        public static DateTime UtcToTimeZone(this DateTime utcDate, string timeZoneId)
        {
            TimeZoneInfo tz;
            // Reads the cached zone under the same lock as the update, as GetDisplayName does.
            lock (TimezoneCache)
            {
                UpdateTzCache(timeZoneId);
                tz = TimezoneCache.TimeZone;
            }
            // The conversion runs outside the lock, using the zone captured inside it.
            return TimeZoneInfo.ConvertTime(utcDate, TimeZoneInfo.Utc, tz);
        }

        /// <summary>
        /// Each half updates the cache for timeZoneId inside its own lock, so the display name
        /// matches the zone even if another thread changed the cache in between.
        /// </summary>
        public static string UtcToTimeZoneString(DateTime utcDate, string timeZoneId, string dateTimeFormat) => UtcToTimeZone(utcDate, timeZoneId).ToString(dateTimeFormat) + " " + GetDisplayName(timeZoneId);

        private static void UpdateTzCache(string timeZoneId)
        {
            // C# lock is reentrant, so callers that already hold this lock can call here.
            lock (TimezoneCache)
            {
                // A blank or unknown id is stored as given, so repeating it also hits the cache
                // and keeps the UTC fallback.
                if (TimezoneCache.TimeZoneId == timeZoneId)
                {
                    return;
                }

                TimeZoneInfo tz = string.IsNullOrWhiteSpace(timeZoneId) || !AllSupportedTimeZones.ContainsKey(timeZoneId ?? string.Empty)
                    ? Utc
                    : AllSupportedTimeZones[timeZoneId];

                TimezoneCache.TimeZone = tz;
                TimezoneCache.TimeZoneId = timeZoneId;
                TimezoneCache.DisplayName = tz.DisplayName;
            }
        }

        private class TzCache
        {
            public string DisplayName { get; set; }
            public TimeZoneInfo TimeZone { get; set; }
            public string TimeZoneId { get; set; }
        }
    }
}
