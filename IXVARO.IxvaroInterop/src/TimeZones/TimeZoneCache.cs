/*
 * Loads the case's time zone rows from tblTimeZones into .NET TimeZoneInfo objects, each paired
 * with its row ID, and keeps them in a static field. Each constructor call reloads that shared
 * field from the given database, so the static TimeZones property reflects the most recently
 * constructed cache and is null until one is constructed.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using VELMELIA.GenUtils.Sql;


namespace IXVARO.IxvaroInterop.TimeZones
{
    public class TimeZoneCache
    {
        static IEnumerable<Tuple<int, TimeZoneInfo>> _timeZones; 

        public TimeZoneCache(IDatabase database)
        {
            if (database == null)
            {
                throw new ArgumentNullException("database");
            }

            _timeZones = CreateIxvaroTimeZones(database);
        }


        public static IEnumerable<Tuple<int,TimeZoneInfo>> TimeZones
        {
            get
            {
                return _timeZones;
            }
        }

        /// <summary>
        /// Removes the GMT offset designator.
        /// </summary>
        /// <param name="displayName">The name with the offset attached.</param>
        /// <returns>
        /// Returns the name without the GMT portion.  Example, "(GMT-07:00) Mountain Time (US)" becomes 
        /// "Mountain Time (US)".
        /// </returns>
        public static string RemoveGmtOffset(string displayName)
        {
            // Example: "(GMT-07:00) Mountain Time (US)" has its ')' at index 10 and a length of
            // 30; since 10 < 28, the text from index 12 is returned. If there is no ')' or it is
            // one of the last two characters, the name is returned unchanged.
            var endParen = displayName.IndexOf(')');
            if (endParen != -1 && endParen < displayName.Length - 2)
            {
                return displayName.Substring(endParen + 2);
            }
            else
            {
                return displayName;
            }
        }


        private IEnumerable<Tuple<int, TimeZoneInfo>> CreateIxvaroTimeZones(IDatabase database)
        {
            // GMTBias is negated minutes, so a bias of 420 gives a base offset of -7 hours; the
            // Name column serves as both the zone ID and the standard name.
            ResultParser<Tuple<int, TimeZoneInfo>> parser = r =>
                Tuple.Create(r.GetInt32(0), TimeZoneInfo.CreateCustomTimeZone(r.GetString(1),
                    TimeSpan.FromMinutes(r.GetInt32(3) * -1),
                    RemoveGmtOffset(r.GetString(2)),
                    r.GetString(1)));

            var query = QueryStart.WithDatabase(database)
                .ReturnsCollection(parser)
                .WithText("SELECT [ID], [Name], [DisplayName], [GMTBias] FROM [tblTimeZones]");

            return query.Execute();
        }
    }
}
