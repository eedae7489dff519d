/*
 * Holds one timestamp, read from XML text or from a DateTime, as a UTC value and renders it in
 * several fixed text layouts. The XML constructor keeps the raw text in OriginalValue and parses
 * it through GetDateTimeFromString, which uses the fallback zone only when the text carries no
 * offset of its own. Every accessor goes through IsValid and Dtc, so an empty or unparsed instance
 * reports DateTime.MinValue and empty strings. The static GetTimeZone resolves zone IDs and, when
 * that fails, uses ParsedLookup, which reads a parenthesised UTC offset through ParseOffsetString
 * and picks a system zone with that base offset.
 */
using VELMELIA.Logging;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using TimeZoneConverter;

namespace PriviDor.QuaroVik.ExtensionLibrary
{
    public class CellebriteDateTime : IComparable<CellebriteDateTime>
    {
        /// <summary>
        /// Serialized by Newtonsoft even though it is private, and used only when parsed text has
        /// neither an offset nor a Z.
        /// </summary>
        [JsonProperty]
        private TimeZoneInfo TimeZoneWhenNotSpecified { get; }

        /*
            XElement is the actual data from the XML that contains the DateTime.
            fieldName is the name of the field within XElement that contains the DateTime. If this is null, it assumes that XElement is - itself - the DateTime.

            If the timezone of the XElement value is naive, use this TimeZone in order to properly convert it to UTC time.
        */

        public CellebriteDateTime(XElement e, string fieldName, TimeZoneInfo timeZoneWhenNotSpecified)
        {
            TimeZoneWhenNotSpecified = timeZoneWhenNotSpecified;

            Dt = null;
            OriginalValue = e.ParseXmlFieldValue(fieldName);

            // A null or empty value leaves Dt null, so IsValid is false and the instance behaves
            // like Empty().
            if (string.IsNullOrEmpty(OriginalValue))
            {
                return;
            }

            // Text that none of the parse steps accept makes DateTime.Parse throw, and that
            // exception leaves this constructor.
            Dt = GetDateTimeFromString(OriginalValue);
        }

        /// <summary>
        /// Returns DateTime.MinValue instead of throwing when the instance is not valid.
        /// </summary>
        public DateTime GetUtcDateTime()
        {
            return Dtc;
        }

        private DateTime GetDateTimeFromString(string string8601)
        {
            DateTimeOffset dto;

            // A value ending in Z with exactly three fraction digits, for example
            // 2021-03-04T05:06:07.123Z, is read here; other shapes fall through to the general parse.
            if (string8601.EndsWith("Z") && DateTimeOffset.TryParseExact(string8601, "yyyy-MM-ddTHH:mm:ss.fffZ", null, DateTimeStyles.None, out dto))
            {
                // dto.DateTime is the clock time as written, and with Z the offset is zero, so
                // this value is already UTC.
                return dto.DateTime;
            }

            // Explicit offsets are shifted to UTC, so 2021-03-04T05:06:07.123+02:00 becomes
            // 03:06:07.123.
            if (DateTimeOffset.TryParseExact(string8601, "yyyy-MM-ddTHH:mm:ss.fffzzz", null, DateTimeStyles.None, out dto) && dto != DateTimeOffset.MinValue)
            {
                return dto.ToUniversalTime().DateTime;
            }

            // DateTime.Parse reads the text with the current culture.
            DateTime tempDt = DateTime.Parse(string8601);
            if (tempDt.Kind != DateTimeKind.Unspecified)
            {
                // The text carried its own offset or Z, so the fallback zone does not apply.
                return tempDt.ToUniversalTime();
            }
            // For 2021-03-04 05:06:07 and a zone at UTC+02:00 with no daylight saving in effect,
            // the result is 03:06:07 UTC.
            if (TimeZoneWhenNotSpecified != null)
            {
                return TimeZoneInfo.ConvertTimeToUtc(tempDt, TimeZoneWhenNotSpecified);
            }
            else
            {
                // With no fallback zone, naive text is taken to be UTC already.
                return DateTime.SpecifyKind(tempDt, DateTimeKind.Utc);
            }
        }

        public void AddDay()
        {
            if (Dt == null)
            {
                return;
            }

            // Shifts only the stored UTC value, while OriginalValue keeps the text the instance
            // was created from.
            Dt = Dt.Value.AddDays(1);
        }

        public CellebriteDateTime(DateTime inputDt)
        {
            //treat the input as UTC
            if (inputDt.Kind == DateTimeKind.Utc)
            {
                Dt = inputDt;
                // The +00:00 suffix is literal text, which matches because a Utc-kind value is
                // stored unchanged.
                OriginalValue = inputDt.ToString("yyyy-MM-ddTHH:mm:ss.fff+00:00");
            }
            else
            {
                //treat inputs as local time
                Dt = inputDt.ToUniversalTime();
                // ToUniversalTime treats Unspecified as well as Local kinds as local time before
                // the literal +00:00 is appended.
                OriginalValue = inputDt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff+00:00");
            }
        }

        public static CellebriteDateTime Now()
        {
            return new CellebriteDateTime(DateTime.UtcNow);
        }

        private CellebriteDateTime()
        {
            Dt = null;
            OriginalValue = "";
        }

        /// <summary>
        /// Gives an instance with no date and a blank OriginalValue, which IsValid rejects.
        /// </summary>
        public static CellebriteDateTime Empty()
        {
            return new CellebriteDateTime();
        }

        [JsonIgnore]
        public bool IsValid
        {
            get
            {
                // Both checks are needed because the XML constructor can store text while leaving
                // Dt null.
                if (Dt == null)
                {
                    return false;
                }
                if (string.IsNullOrWhiteSpace(OriginalValue))
                {
                    return false;
                }
                return true;
            }
        }

        [JsonProperty]
        public string OriginalValue { get; }

        [JsonProperty]
        private DateTime? Dt { set; get; }

        [JsonIgnore]
        private DateTime Dtc
        {
            get
            {
                if (IsValid)
                    return Dt.Value;

                // Because of this fallback, invalid instances sort before any valid date in
                // CompareTo.
                return DateTime.MinValue;
            }
        }

        [JsonIgnore]
        public string ISO8601
        {
            get
            {
                if (!IsValid)
                    return "";

                // Produces text such as 2021-03-04T05:06:07+00:00, and fractional seconds are
                // dropped.
                return new DateTimeOffset(Dtc, TimeSpan.Zero).ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
            }
        }

        [JsonIgnore]
        public string LegacyC9AFormat
        {
            get
            {
                if (!IsValid)
                    return "";

                // The sortable pattern has no offset, for example 2021-03-04T05:06:07.
                return Dtc.ToString("s", CultureInfo.InvariantCulture);
            }
        }

        [JsonIgnore]
        public string LANROZOFull => LegacyC9AFormat;

        [JsonIgnore]
        public string LANROZODateOnly
        {
            get
            {
                if (!IsValid)
                    return "";

                // For example 03/04/2021.
                return Dtc.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            }
        }

        [JsonIgnore]
        public string LANROZOTimeOnly
        {
            get
            {
                if (!IsValid)
                    return "";

                // For example 5:06:07 AM.
                return Dtc.ToString("T", new CultureInfo("en-US")); //purposely using US locale to use 12hr
            }
        }

        public override string ToString()
        {
            return LANROZOFull;
        }

        public int CompareTo(CellebriteDateTime other)
        {
            // A null other ranks below any instance, even an invalid one.
            if (other == null)
                return 1;

            return Dtc.CompareTo(other.Dtc);
        }

        /// <summary>
        /// Both operators delegate to CompareTo on the left operand.
        /// </summary>
        public static bool operator >(CellebriteDateTime left, CellebriteDateTime right)
        {
            return (left.CompareTo(right) > 0);
        }

        public static bool operator <(CellebriteDateTime left, CellebriteDateTime right)
        {
            return (left.CompareTo(right) < 0);
        }

        public static TimeZoneInfo GetTimeZone(string timeZoneId)
        {
            // TZConvert accepts both IANA and Windows IDs, and any exception here, such as one for
            // an unknown ID, sends the lookup to ParsedLookup.
            try
            {
                // fix to convert windows style timezones back to legacy style
                if (timeZoneId.Length > 0 && timeZoneId[0] == '_')
                {
                    // A leading underscore is stripped, so _Pacific Standard Time becomes Pacific
                    // Standard Time.
                    timeZoneId = timeZoneId.Substring(1);
                }

                return TZConvert.GetTimeZoneInfo(timeZoneId);
            }
            catch (Exception e)
            {
                Log.Warning($"CellebriteDateTime.GetTimeZone({timeZoneId}) unresolvable directly, " +
                            $"attempting parsing ({e.ToString()})");

                // ParsedLookup either returns a zone or throws TimeZoneNotFoundException to the
                // caller.
                return ParsedLookup(timeZoneId);
            }
        }

        private static TimeZoneInfo ParsedLookup(string timeZoneId)
        {
            // Repeats the logic of the static ExtractOffset below.
            string ExtractOffset(string input)
            {
                // Takes the trimmed text between the first ( and the first ), so "(UTC-05:00)
                // Eastern" gives "UTC-05:00".
                var start = input.IndexOf('(') + 1;
                var end = input.IndexOf(')');

                if (start == -1 || end == -1) //There was no '(' or ')' character found
                {
                    return "";
                }

                return input.Substring(start, end - start).Trim();
            }

            string offset = ExtractOffset(timeZoneId);

            var timeZones = TimeZoneInfo.GetSystemTimeZones();

            //parse & cast the timezone offset to a timespan
            if (ParseOffsetString(offset, out var ts))
            {
                // Returns the first system zone whose standard offset matches, so zones sharing an
                // offset resolve to whichever the system lists first, and daylight rules are not
                // considered.
                foreach (var tz in timeZones)
                {
                    if (tz.BaseUtcOffset == ts)
                    {
                        return tz;
                    }
                }
            }

            Log.Error($"CellebriteDateTime.ParsedLookup({timeZoneId}) " +
                      $"wasn't found (offset='{offset}')");

            // Reached when the offset is missing, cannot be parsed or matches no zone.
            throw new TimeZoneNotFoundException(timeZoneId);
        }

        public DateTime ConvertToTimeZone(TimeZoneInfo timeZoneInfo)
        {
            // An invalid instance converts from DateTime.MinValue.
            return TimeZoneInfo.ConvertTimeFromUtc(Dtc, timeZoneInfo);
        }

        internal static string ExtractOffset(string input)
        {
            var start = input.IndexOf('(') + 1;
            var end = input.IndexOf(')');

            if (start == -1 || end == -1) //There was no '(' or ')' character found
            {
                return "";
            }

            return input.Substring(start, end - start).Trim();
        }

        internal static bool ParseOffsetString(string offsetString, out TimeSpan tsOffset)
        {
            tsOffset = TimeSpan.Zero;

            try
            {
                // A minus sign anywhere in the text makes both the hours and the minutes negative.
                var negative = offsetString.Contains('-');

                // For UTC-05:30 the colon is at index 6, so hours come from index 4 ("05") and
                // minutes from index 7 ("30"), giving minus 5 hours 30 minutes.
                var colon = offsetString.IndexOf(':') - 2; //Two digits before the first colon
                int h = int.Parse(offsetString.Substring(colon, 2));
                int m = int.Parse(offsetString.Substring(colon + 3, 2)); //Add 3 to index to skip the colon

                if (negative)
                {
                    h = -h;
                    m = -m;
                }

                tsOffset = TimeSpan.FromHours(h) + TimeSpan.FromMinutes(m);
                return true;
            }
            catch
            {
                // A missing colon, text that is too short or parts that are not digits throw
                // inside the try and yield false with a zero offset.
                return false;
            }
        }

    }
}
