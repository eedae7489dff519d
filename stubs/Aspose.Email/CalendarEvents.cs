// Part of the stand-in for Aspose.Email.Calendar (paid, not served), for the members the document
// processing engine (063) calls on an appointment read from iCalendar: organizer, attendees
// (ROLE=OPT-PARTICIPANT ones apart), start, end, created and modified dates, description, status,
// the all-day flag, inline attachments (ATTACH;ENCODING=BASE64) and the recurrence rule (RRULE:
// FREQ, INTERVAL, COUNT, UNTIL, BYDAY, BYMONTHDAY, BYMONTH, BYSETPOS), from the event's lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Email.Calendar.Recurrences;

namespace Aspose.Email.Calendar
{
    [Flags]
    public enum AppointmentFlags
    {
        None = 0,
        AllDayEvent = 1,
    }

    public enum AppointmentStatus
    {
        NotDefined,
        Tentative,
        Confirmed,
        Cancelled,
    }

    public enum AppointmentSaveFormat
    {
        Ics,
    }

    public partial class Appointment
    {
        /// <summary>
        /// These properties can only be set from the parsed event in this stub; Aspose.Email's
        /// Appointment lets callers set them.
        /// </summary>
        public MailAddress Organizer { get; private set; }

        public MailAddressCollection Attendees { get; } = new MailAddressCollection();

        public MailAddressCollection OptionalAttendees { get; } = new MailAddressCollection();

        public DateTime StartDate { get; private set; }

        public DateTime EndDate { get; private set; }

        public DateTime CreatedDate { get; private set; }

        public DateTime LastModifiedDate { get; private set; }

        public string Description { get; private set; }

        public AppointmentStatus Status { get; private set; }

        public AppointmentFlags Flags { get; private set; }

        public AttachmentCollection Attachments { get; } = new AttachmentCollection();

        /// <summary>The recurrence rule, or null for a single event.</summary>
        public RecurrencePattern Recurrence { get; private set; }

        public static Appointment Load(Stream stream)
        {
            return Load(stream, new AppointmentLoadOptions());
        }

        private Appointment ReadEventLines(List<string> lines)
        {
            TimeSpan? duration = null;
            foreach (var line in lines)
            {
                ParseLine(line, out string name, out Dictionary<string, string> parameters, out string value);
                switch (name)
                {
                    case "ORGANIZER":
                        Organizer = Address(parameters, value);
                        break;
                    case "ATTENDEE":
                        parameters.TryGetValue("ROLE", out string role);
                        (string.Equals(role, "OPT-PARTICIPANT", StringComparison.OrdinalIgnoreCase) ? OptionalAttendees : Attendees).Add(Address(parameters, value));
                        break;
                    case "DTSTART":
                        StartDate = ParseDate(value, parameters);
                        if (IsDateOnly(value, parameters)) Flags |= AppointmentFlags.AllDayEvent;
                        break;
                    case "DTEND":
                        EndDate = ParseDate(value, parameters);
                        break;
                    case "DURATION":
                        try { duration = System.Xml.XmlConvert.ToTimeSpan(value.Trim()); } catch (FormatException) { }
                        break;
                    case "CREATED":
                        CreatedDate = ParseDate(value, parameters);
                        break;
                    case "LAST-MODIFIED":
                        LastModifiedDate = ParseDate(value, parameters);
                        break;
                    case "DESCRIPTION":
                        Description = Unescape(value);
                        break;
                    case "STATUS":
                        Status = value.Trim().ToUpperInvariant() == "TENTATIVE" ? AppointmentStatus.Tentative
                            : value.Trim().ToUpperInvariant() == "CONFIRMED" ? AppointmentStatus.Confirmed
                            : value.Trim().ToUpperInvariant() == "CANCELLED" ? AppointmentStatus.Cancelled
                            : AppointmentStatus.NotDefined;
                        break;
                    case "ATTACH":
                        parameters.TryGetValue("ENCODING", out string encoding);
                        if (string.Equals(encoding, "BASE64", StringComparison.OrdinalIgnoreCase))
                        {
                            parameters.TryGetValue("X-FILENAME", out string fileName);
                            if (fileName == null) parameters.TryGetValue("FILENAME", out fileName);
                            var attachment = new Attachment(new MemoryStream(Convert.FromBase64String(value.Trim())), fileName ?? "attachment");
                            if (parameters.TryGetValue("FMTTYPE", out string type))
                            {
                                try { attachment.ContentType = new System.Net.Mime.ContentType(type); } catch (FormatException) { }
                            }
                            Attachments.Add(attachment);
                        }
                        break;
                    case "RRULE":
                        Recurrence = RecurrencePattern.Parse(value);
                        break;
                }
            }
            if (EndDate == default(DateTime) && duration.HasValue)
                EndDate = StartDate + duration.Value;
            return this;
        }

        /// <summary>Writes the event as an iCalendar file (the properties this stand-in holds).</summary>
        public void Save(Stream stream, AppointmentSaveFormat format)
        {
            string Date(DateTime d) => d.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
            var ics = new StringBuilder("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VEVENT\r\n");
            if (UniqueId != null) ics.Append("UID:").Append(UniqueId).Append("\r\n");
            if (Summary != null) ics.Append("SUMMARY:").Append(Summary).Append("\r\n");
            if (Location != null) ics.Append("LOCATION:").Append(Location).Append("\r\n");
            if (StartDate != default(DateTime)) ics.Append("DTSTART:").Append(Date(StartDate)).Append("\r\n");
            if (EndDate != default(DateTime)) ics.Append("DTEND:").Append(Date(EndDate)).Append("\r\n");
            if (Recurrence != null) ics.Append("RRULE:").Append(Recurrence.Rule).Append("\r\n");
            ics.Append("END:VEVENT\r\nEND:VCALENDAR\r\n");
            byte[] bytes = Encoding.UTF8.GetBytes(ics.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        internal static void ParseLine(string line, out string name, out Dictionary<string, string> parameters, out string value)
        {
            parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // The value starts at the first colon outside a quoted parameter value.
            int colon = -1;
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '"') quoted = !quoted;
                else if (line[i] == ':' && !quoted) { colon = i; break; }
            }
            string head = colon < 0 ? line : line.Substring(0, colon);
            value = colon < 0 ? string.Empty : line.Substring(colon + 1);
            var parts = head.Split(';');
            name = parts[0].ToUpperInvariant();
            foreach (var part in parts.Skip(1))
            {
                int eq = part.IndexOf('=');
                if (eq > 0) parameters[part.Substring(0, eq)] = part.Substring(eq + 1).Trim('"');
            }
        }

        private static MailAddress Address(Dictionary<string, string> parameters, string value)
        {
            parameters.TryGetValue("CN", out string name);
            string address = value.Trim();
            if (address.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase)) address = address.Substring(7);
            return new MailAddress(address, name);
        }

        private static bool IsDateOnly(string value, Dictionary<string, string> parameters)
        {
            return (parameters.TryGetValue("VALUE", out string kind) && kind.Equals("DATE", StringComparison.OrdinalIgnoreCase)) || value.Trim().Length == 8;
        }

        /// <summary>A date-time: UTC when it ends in Z, else as written (local to its TZID).</summary>
        internal static DateTime ParseDate(string value, Dictionary<string, string> parameters)
        {
            value = value.Trim();
            var styles = DateTimeStyles.None;
            if (value.EndsWith("Z"))
            {
                value = value.TrimEnd('Z');
                styles = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
            }
            string[] formats = { "yyyyMMdd'T'HHmmss", "yyyyMMdd'T'HHmm", "yyyyMMdd" };
            return DateTime.TryParseExact(value, formats, CultureInfo.InvariantCulture, styles, out DateTime result) ? result : DateTime.MinValue;
        }

        private static string Unescape(string value)
        {
            return value.Replace("\\n", "\n").Replace("\\N", "\n").Replace("\\,", ",").Replace("\\;", ";").Replace("\\\\", "\\");
        }
    }
}

namespace Aspose.Email.Calendar.Recurrences
{
    public enum CalendarDay { None = 0, Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday }

    public enum CalendarMonth { None = 0, January, February, March, April, May, June, July, August, September, October, November, December }

    public enum DayPosition { Unknown = 0, First, Second, Third, Fourth, Last }

    /// <summary>A recurrence rule (RFC 5545 RRULE).</summary>
    public abstract class RecurrencePattern
    {
        public int Interval { get; set; } = 1;

        /// <summary>The number of occurrences (COUNT); 0 when the rule gives none.</summary>
        public int Occurs { get; set; }

        /// <summary>The last occurrence (UNTIL); DateTime.MinValue when the rule gives none.</summary>
        public DateTime EndDate { get; set; } = DateTime.MinValue;

        internal string Rule { get; private set; }

        internal static RecurrencePattern Parse(string rule)
        {
            var parts = rule.Trim().Split(';').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
                .ToDictionary(p => p[0].ToUpperInvariant(), p => p[1], StringComparer.OrdinalIgnoreCase);
            parts.TryGetValue("FREQ", out string freq);
            RecurrencePattern pattern;
            switch ((freq ?? string.Empty).ToUpperInvariant())
            {
                case "DAILY": pattern = new DailyRecurrencePattern(); break;
                case "WEEKLY":
                    pattern = new WeeklyRecurrencePattern
                    {
                        StartDays = parts.TryGetValue("BYDAY", out string weekDays) ? weekDays.Split(',').Select(d => Day(d).Item2).Where(d => d != CalendarDay.None).ToArray() : new CalendarDay[0],
                    };
                    break;
                case "MONTHLY":
                    var monthly = new MonthlyRecurrencePattern();
                    SetDayFields(parts, (day, pos) => { monthly.StartDay = day; monthly.StartPosition = pos; }, offset => monthly.StartOffset = offset);
                    pattern = monthly;
                    break;
                case "YEARLY":
                    var yearly = new YearlyRecurrencePattern();
                    SetDayFields(parts, (day, pos) => { yearly.StartDay = day; yearly.StartPosition = pos; }, offset => yearly.StartOffset = offset);
                    if (parts.TryGetValue("BYMONTH", out string month) && int.TryParse(month.Split(',')[0], out int m) && m >= 1 && m <= 12)
                        yearly.StartMonth = (CalendarMonth)m;
                    pattern = yearly;
                    break;
                default: return null;
            }
            if (parts.TryGetValue("INTERVAL", out string interval) && int.TryParse(interval, out int i) && i > 0) pattern.Interval = i;
            if (parts.TryGetValue("COUNT", out string count) && int.TryParse(count, out int c)) pattern.Occurs = c;
            if (parts.TryGetValue("UNTIL", out string until)) pattern.EndDate = Appointment.ParseDate(until, new Dictionary<string, string>());
            pattern.Rule = rule.Trim();
            return pattern;
        }

        private static void SetDayFields(Dictionary<string, string> parts, Action<CalendarDay, DayPosition> setDay, Action<int> setOffset)
        {
            if (parts.TryGetValue("BYDAY", out string byDay))
            {
                var (position, day) = Day(byDay.Split(',')[0]);
                if (position == 0 && parts.TryGetValue("BYSETPOS", out string setPos)) int.TryParse(setPos, out position);
                setDay(day, position == -1 ? DayPosition.Last : position >= 1 && position <= 4 ? (DayPosition)position : DayPosition.Unknown);
            }
            if (parts.TryGetValue("BYMONTHDAY", out string monthDay) && int.TryParse(monthDay.Split(',')[0], out int offset))
                setOffset(offset);
        }

        /// <summary>"2MO" gives (2, Monday); "-1FR" (-1, Friday); "TU" (0, Tuesday).</summary>
        private static (int, CalendarDay) Day(string value)
        {
            value = value.Trim().ToUpperInvariant();
            string[] codes = { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };
            if (value.Length < 2) return (0, CalendarDay.None);
            int index = Array.IndexOf(codes, value.Substring(value.Length - 2));
            int.TryParse(value.Substring(0, value.Length - 2), out int position);
            return (position, index < 0 ? CalendarDay.None : (CalendarDay)(index + 1));
        }
    }

    public class DailyRecurrencePattern : RecurrencePattern
    {
    }

    public class WeeklyRecurrencePattern : RecurrencePattern
    {
        public CalendarDay[] StartDays { get; set; } = new CalendarDay[0];
    }

    public class MonthlyRecurrencePattern : RecurrencePattern
    {
        public CalendarDay StartDay { get; set; }

        public DayPosition StartPosition { get; set; }

        /// <summary>The day of the month (BYMONTHDAY); 0 when the rule gives none.</summary>
        public int StartOffset { get; set; }
    }

    public class YearlyRecurrencePattern : RecurrencePattern
    {
        public CalendarDay StartDay { get; set; }

        public CalendarMonth StartMonth { get; set; }

        public DayPosition StartPosition { get; set; }

        public int StartOffset { get; set; }
    }
}
