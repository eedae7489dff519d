// Stand-in for Aspose.Email.Calendar's Appointment loading: reads an iCalendar (RFC 5545) or
// vCalendar stream and keeps its first event; a stream without one is refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Aspose.Email.Calendar
{
    public class AppointmentLoadOptions
    {
        /// <summary>Reads the byte order mark to choose the text encoding (else UTF-8).</summary>
        public bool DetectEncoding { get; set; }
        /// <summary>Organizer and attendee addresses are not checked to be SMTP addresses.</summary>
        public bool IgnoreSmtpAddressCheck { get; set; }
    }

    public partial class Appointment
    {
        private Appointment(Dictionary<string, string> properties)
        {
            properties.TryGetValue("SUMMARY", out var summary);
            properties.TryGetValue("UID", out var uid);
            properties.TryGetValue("LOCATION", out var location);
            Summary = summary;
            UniqueId = uid;
            Location = location;
        }

        /// <summary>
        /// These three are read-only in this stub; Aspose.Email lets callers set the summary, id
        /// and location.
        /// </summary>
        public string Summary { get; }
        public string UniqueId { get; }
        public string Location { get; }

        public static Appointment Load(Stream stream, AppointmentLoadOptions options)
        {
            string text;
            using (var reader = new StreamReader(stream, Encoding.UTF8, options?.DetectEncoding ?? true, 4096, true))
            {
                text = reader.ReadToEnd();
            }

            // Unfold continuation lines (a line break followed by a space or tab).
            text = text.Replace("\r\n", "\n").Replace("\n ", string.Empty).Replace("\n\t", string.Empty);
            var lines = text.Split('\n');

            int i = 0;
            while (i < lines.Length && lines[i].Trim().Length == 0)
                i++;
            if (i == lines.Length || !lines[i].Trim().Equals("BEGIN:VCALENDAR", StringComparison.OrdinalIgnoreCase))
                throw new FormatException("The stream holds no calendar (BEGIN:VCALENDAR expected).");

            Dictionary<string, string> ev = null;
            var eventLines = new List<string>();
            int depth = 0;
            for (; i < lines.Length; i++)
            {
                var line = lines[i].TrimEnd('\r');
                int colon = line.IndexOf(':');
                if (colon <= 0)
                    continue;
                var name = line.Substring(0, colon);
                var value = line.Substring(colon + 1);
                int semicolon = name.IndexOf(';');
                if (semicolon > 0)
                    name = name.Substring(0, semicolon);
                name = name.ToUpperInvariant();

                if (name == "BEGIN")
                {
                    depth++;
                    if (ev == null && value.Trim().Equals("VEVENT", StringComparison.OrdinalIgnoreCase))
                        ev = new Dictionary<string, string>();
                }
                else if (name == "END")
                {
                    depth--;
                    if (ev != null && value.Trim().Equals("VEVENT", StringComparison.OrdinalIgnoreCase))
                        return new Appointment(ev).ReadEventLines(eventLines);
                }
                else if (ev != null)
                {
                    if (depth == 2)
                        eventLines.Add(line);
                    if (!ev.ContainsKey(name))
                        ev[name] = value;
                }
            }
            throw new FormatException("The calendar holds no complete event (VEVENT).");
        }
    }
}
