/*
 * Fills a DpsEmail from a parsed iCalendar appointment and a dictionary of its raw property values
 * keyed by property name. SubProcessCalendar is the entry point: it sets metadata (raw-dictionary
 * values first, then the Appointment's own fields and recurrence text), then optional body
 * content, then hashing, and finally either clears the content or adds content headers, handing
 * large content to the expander. Each stage records its failure in doc.Exceptions instead of
 * throwing, so later stages still run. The recurrence helpers append to one shared StringBuilder
 * in a fixed order: pattern phrase, then times, then the effective/until tail.
 */
using Aspose.Email;
using Aspose.Email.Calendar;
using VELMELIA.Logging;
using IXVARO.Dps.Content;
using IXVARO.Dps.Hashing;
using IXVARO.Dps.Mail.Outlook;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MailAddressCollection = Aspose.Email.MailAddressCollection;


namespace IXVARO.Dps.Mail
{
    public static class AsposeIcsUtil
    {
        /// <summary>
        /// Reads the whole attachment into memory from the stream's current position; the using
        /// block disposes the stream obtained from ContentStream once it has been copied.
        /// </summary>
        public static byte[] GetAttachmentAsByteArray(Attachment attachment)
        {
            using (var stream = attachment.ContentStream)
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Stage order matters: metadata is set before content and hashing, and hashing runs while
        /// doc.Content still holds the trimmed description without headers, before the content is
        /// cleared or headers are added.
        /// </summary>
        public static void SubProcessCalendar(DpsEmail doc, ExpanderBase expander, Appointment calendar, Dictionary<string, string> calendarContent)
        {
            // Only a missing or blank class is defaulted; a class already set by the caller is
            // kept.
            if (string.IsNullOrWhiteSpace(doc.MessageClass))
            {
                doc.MessageClass = "IPM.APPOINTMENT";
            }

            // Handle metadata
            try
            {
                doc.AppliedProcesses |= SubProcessFlags.Meta;
                // Parsed values run first. SetCalendarMetadata then keeps IsPrivate in line with
                // the parsed sensitivity and replaces From.
                SetParsedCalendarMetadata(doc, calendarContent);
                // SetCalendarMetadata's UpdateDates fallback reads doc.Sent, which
                // SetParsedCalendarMetadata has just filled from DTSTAMP when present.
                SetCalendarMetadata(doc, calendar);
                if (calendar.Recurrence == null)
                {
                    // A non-recurring appointment gets the literal "None"; SetRecurrenceData is
                    // skipped because it reads members of calendar.Recurrence directly.
                    doc.AppointmentData.RecurrenceType = "None";
                }
                else
                {
                    SetRecurrenceData(doc, calendar, calendarContent);
                }
            }
            catch (Exception ex)
            {
                // Any throw in this block abandons the remaining metadata steps, e.g. a malformed
                // DTSTART leaves RecurrencePattern unset, but content and hashing still run.
                doc.Exceptions.Add(
                  new MetadataExtractionException("Failed to retrieve all metadata for the calendar file", ex));
            }

            // Handle Content
            if (MailUtil.ContentRequired(expander))
            {
                try
                {
                    doc.AppliedProcesses |= SubProcessFlags.Content;
                    SetContent(doc, calendar);
                }
                catch (Exception ex)
                {
                    // Content failures are recorded and processing continues to hashing with
                    // whatever Content was already set.
                    doc.Exceptions.Add(new ContentExtractonException(ex.Message, ex));
                }
            }

            // Handle hashing
            if ((expander.ListingSubProcesses & SubProcessFlags.Hash) == SubProcessFlags.Hash)
            {
                // With AnalysisPerformsAllHashing the attachment MD5s are computed here before
                // HashMailItem; otherwise the expander hashes the mail content itself and no
                // attachment hashes are added by this class.
                if (expander.AnalysisPerformsAllHashing)
                {
                    HashCalendarItem(doc, expander, calendar);
                }
                else
                {
                    expander.HashMailContent(doc);
                }
            }

            // Clear the Content property if it wasn't explicitly requested
            if (!((expander.ListingSubProcesses & SubProcessFlags.Content) == SubProcessFlags.Content)
                && (doc.AppliedProcesses & SubProcessFlags.Content) == SubProcessFlags.Content)
            {
                // Reached when content was extracted in this call but ListingSubProcesses lacks
                // the Content flag; the early return also skips the header step and PutContent.
                doc.ResetContentFields();
                return;
            }
            else
            {
                // This branch also runs when no content was extracted at all; headers are still
                // computed from doc and, with IncludeMetadataInContent, prepended to whatever
                // Content holds.
                var contentHeaders = ContentHeaders.GetContentHeaders(doc);
                if (expander.IncludeMetadataInContent)
                {
                    doc.Content = ContentHeaders.AddHeaderToContent(doc.Content, contentHeaders, true);
                    // ContentSize must be recomputed because the headers lengthen Content, and it
                    // drives the MaxContentBuffer check below.
                    doc.ContentSize = doc.Content.Length;
                }
                else
                {
                    doc.ContentHeaders = contentHeaders;
                }
            }

            // Put content as a file, if necessary
            if (doc.ContentSize > expander.MaxContentBuffer)
            {
                // Only content strictly longer than MaxContentBuffer goes to the expander; with a
                // buffer of 1000, a 1001-character Content goes through PutContent and a
                // 1000-character one stays inline.
                expander.PutContent(doc, doc.Content);
            }
        }

        /// <summary>
        /// Gives "every day" for an interval of 0 or 1 and "every 3 days" for 3; no trailing space
        /// is added, because CreateRecurrenceTimes starts its own text with a space.
        /// </summary>
        private static void CreateDailyRecurrence(StringBuilder recurText, int interval)
        {
            recurText.Append("every ");
            if (interval <= 1)
            {
                recurText.Append("day");
            }
            else
            {
                recurText.Append(interval).Append(" days");
            }
        }

        /// <summary>
        /// The positional form needs both a known position and a day; with interval 3 it reads "the
        /// &lt;position&gt; &lt;Day&gt; of every 3 months", the position name lowercased and the
        /// day name as the enum spells it. Otherwise a positive StartOffset of 15 gives "the 15th
        /// of every month"; with neither, nothing is appended here and the text begins with the
        /// times.
        /// </summary>
        private static void CreateMonthlyRecurrence(StringBuilder recurText, int interval, Aspose.Email.Calendar.Recurrences.MonthlyRecurrencePattern pattern)
        {
            Aspose.Email.Calendar.Recurrences.CalendarDay day = pattern.StartDay;
            int startOffset = pattern.StartOffset;
            Aspose.Email.Calendar.Recurrences.DayPosition pos = pattern.StartPosition;

            if (pos > Aspose.Email.Calendar.Recurrences.DayPosition.Unknown && day > Aspose.Email.Calendar.Recurrences.CalendarDay.None)
            {
                string posStr = pos.ToString().ToLower();
                recurText.Append("the " + posStr + " " + day.ToString() + " of every ");
                if (interval > 1)
                {
                    recurText.Append($"{interval} months");
                }
                else
                {
                    recurText.Append("month");
                }
            }
            else if (startOffset > 0)
            {
                recurText.Append($"the {startOffset}{GetDaySuffix(startOffset)} of every month");
            }
        }

        /// <summary>
        /// Matches keys by prefix, so any key beginning with DTSTART or DTEND counts, not just the
        /// bare name; the loop stops once both values are non-blank, and until then a later
        /// matching key overwrites an earlier one.
        /// </summary>
        private static void CreateRecurrenceTimes(StringBuilder recurText, IReadOnlyDictionary<string, string> calendarContent)
        {
            var start = string.Empty;
            var end = string.Empty;
            var dtStart = DateTime.MinValue;
            var dtEnd = DateTime.MinValue;
            var isStart = false;
            var isEnd = false;

            foreach (var item in calendarContent.Keys)
            {
                if (item.StartsWith("DTSTART")) { start = calendarContent[item]; }
                if (item.StartsWith("DTEND")) { end = calendarContent[item]; }
                if (!string.IsNullOrWhiteSpace(start) && !string.IsNullOrWhiteSpace(end)) { break; }
            }

            if (!string.IsNullOrEmpty(start))
            {
                // A 'T' at index 8 marks a date-time, e.g. "20200101T093000". A date-only value
                // parses but sets no flag, so it adds no time text. A trailing 'Z' is accepted;
                // any other form makes ParseExact throw.
                isStart = start.IndexOf("T") == 8;
                var format = isStart ? "yyyyMMddTHHmmss" : "yyyyMMdd";
                dtStart = DateTime.ParseExact(start, new[] { format, format + "Z" }, CultureInfo.CurrentCulture, DateTimeStyles.None);
                // "hh:mm tt" is a 12-hour clock with the current culture's AM/PM designator, so
                // "20200101T093000" becomes "09:30 AM" under an English culture.
                start = dtStart.ToString("hh:mm tt");
            }

            if (!string.IsNullOrEmpty(end))
            {
                isEnd = end.IndexOf("T") == 8;
                var format = isEnd ? "yyyyMMddTHHmmss" : "yyyyMMdd";
                dtEnd = DateTime.ParseExact(end, new[] { format, format + "Z" }, CultureInfo.CurrentCulture, DateTimeStyles.None);
                end = dtEnd.ToString("hh:mm tt");
            }

            // Neither value carried a time, e.g. both were date-only, so no time phrase is added.
            if (isStart == false && isEnd == false) return;

            if (isStart && isEnd)
            {
                // Equal instants give " at 09:30 AM"; otherwise 09:30 and 10:00 give " from 09:30
                // AM to 10:00 AM". The full DateTime is compared, so the same clock time on
                // different dates still takes the from/to form.
                if (dtStart == dtEnd)
                {
                    recurText.Append(" at " + start);
                }
                else
                {
                    recurText.Append(" from " + start + " to " + end);
                }
            }
            else if (isStart)
            {
                recurText.Append(" starting at " + start);
            }
            else
            {
                // Reached only when the end alone has a time, giving e.g. " until 05:00 PM".
                recurText.Append(" until " + end);
            }
        }

        /// <summary>
        /// Joins the day names with English list punctuation: one day gives "D1", two give "D1 and
        /// D2", three give "D1, D2, and D3". Interval 2 inserts "2 weeks on " after "every ";
        /// interval 1 gives just "every D1 and D2". An empty StartDays leaves only "every ".
        /// </summary>
        private static void CreateWeeklyRecurrence(StringBuilder recurText, int interval, Aspose.Email.Calendar.Recurrences.WeeklyRecurrencePattern pattern)
        {
            Aspose.Email.Calendar.Recurrences.CalendarDay[] days = pattern.StartDays;
            recurText.Append("every ");
            if (interval > 1)
            {
                recurText.Append($"{interval} weeks on ");
            }

            int dayCount = days.Length;
            int count = 1;
            foreach (var d in days)
            {
                if (count == dayCount)
                {
                    if (dayCount == 2)
                    {
                        recurText.Append(" and ");
                    }
                    else if (dayCount > 2)
                    {
                        recurText.Append(", and ");
                    }
                }
                else if (count > 1)
                {
                    recurText.Append(", ");
                }

                recurText.Append(d.ToString());
                count++;
            }
        }

        /// <summary>
        /// With a month set and interval 2, offset 4 gives "every 2 years on &lt;Month&gt; 4th" and
        /// a position gives "every 2 years on the &lt;position&gt; &lt;Day&gt; of &lt;Month&gt;".
        /// With interval 1 the offset form is "every &lt;Month&gt; 4th" and the position form has
        /// no "every" prefix. Without a month only "every year" or "every 3 years" is written.
        /// </summary>
        private static void CreateYearlyRecurrence(StringBuilder recurText, int interval, Aspose.Email.Calendar.Recurrences.YearlyRecurrencePattern pattern)
        {
            Aspose.Email.Calendar.Recurrences.CalendarDay day = pattern.StartDay;
            Aspose.Email.Calendar.Recurrences.CalendarMonth month = pattern.StartMonth;
            int startOffset = pattern.StartOffset;
            Aspose.Email.Calendar.Recurrences.DayPosition pos = pattern.StartPosition;

            if (month > Aspose.Email.Calendar.Recurrences.CalendarMonth.None)
            {
                string monthStr = month.ToString();
                if (interval > 1)
                {
                    recurText.Append($"every {interval} years on ");
                }

                if (pos > Aspose.Email.Calendar.Recurrences.DayPosition.Unknown && day > Aspose.Email.Calendar.Recurrences.CalendarDay.None)
                {
                    string dayStr = day.ToString();
                    string posStr = pos.ToString().ToLower();
                    recurText.Append("the " + posStr + " " + dayStr + " of " + monthStr);
                }
                else if (startOffset > 0)
                {
                    if (interval <= 1) { recurText.Append("every "); }
                    recurText.Append(monthStr + $" {startOffset}{GetDaySuffix(startOffset)}");
                }
            }
            else
            {
                if (interval > 1)
                {
                    recurText.Append($"every {interval} years");
                }
                else
                {
                    recurText.Append("every year");
                }
            }
        }

        /// <summary>
        /// Only 1, 21, 31, 2, 22, 3 and 23 have cases, so 11, 12 and 13 fall to "th"; e.g. 22 gives
        /// "22nd" and 12 gives "12th".
        /// </summary>
        private static string GetDaySuffix(int day)
        {
            switch (day)
            {
                case 1:
                case 21:
                case 31:
                    return "st";
                case 2:
                case 22:
                    return "nd";
                case 3:
                case 23:
                    return "rd";
                default:
                    return "th";
            }
        }

        /// <summary>
        /// One MD5-only provider is reused; Md5Hash is read right after each HashBytes call, so the
        /// list gains one hash per attachment in attachment order.
        /// </summary>
        private static void HashAttachments(DpsEmail doc, Appointment calendar)
        {
            var hashProv = new DefaultHashProvider { Algos = HashAlgorithms.Md5 };
            foreach (var attachment in calendar.Attachments)
            {
                var attachmentBytes = GetAttachmentAsByteArray(attachment);
                hashProv.HashBytes(attachmentBytes);
                doc.AttachmentMd5Hashes.Add(hashProv.Md5Hash);
            }
        }

        /// <summary>
        /// Attachments are hashed only when there is at least one and the AttContent field is
        /// required; a failure in either step is recorded as a HashingException, and a failure in
        /// the attachment step also skips HashMailItem.
        /// </summary>
        private static void HashCalendarItem(DpsEmail doc, ExpanderBase expander, Appointment calendar)
        {
            try
            {
                if (calendar.Attachments.Count > 0
                    && (expander.RequiredMailHashFields & MailHashFlags.AttContent) == MailHashFlags.AttContent)
                {
                    HashAttachments(doc, calendar);
                }

                expander.HashMailItem(doc);
            }
            catch (Exception ex)
            {
                doc.Exceptions.Add(new HashingException(ex.Message, ex));
            }
        }

        /// <summary>
        /// Names are joined with ";" in attachment order; with no attachments DisplayAttachments
        /// keeps its previous value.
        /// </summary>
        private static void SetAttachmentDisplayNames(DpsEmail doc, Appointment calendar)
        {
            var attNames = calendar.Attachments.Select(attachment => attachment.Name).ToList();
            if (attNames.Count > 0)
            {
                doc.DisplayAttachments = string.Join(";", attNames.ToArray());
            }
        }

        /// <summary>
        /// Each attendee yields one entry in the same order; the SMTP address is empty unless both
        /// the user and host parts are present, while the display name is copied either way.
        /// </summary>
        private static AddressEntryList SetCalendarAddressList(MailAddressCollection collection)
        {
            var entryList = new AddressEntryList();
            foreach (var attendee in collection)
            {
                var smpt = (string.IsNullOrEmpty(attendee.User) ||
                              string.IsNullOrEmpty(attendee.Host))
                  ? string.Empty
                  : attendee.Address;
                var entry = new AddressEntry
                {
                    DisplayName = attendee.DisplayName,
                    SmtpAdress = smpt
                };
                entryList.Add(entry);
            }

            return entryList;
        }

        /// <summary>
        /// Overwrites most message-level fields with fixed values for a calendar item; IsPrivate is
        /// derived from Sensitivity, which SetParsedCalendarMetadata may already have set from
        /// CLASS.
        /// </summary>
        private static void SetCalendarMetadata(DpsEmail doc, Appointment calendar)
        {
            // Set defaults
            doc.AppliedProcesses |= SubProcessFlags.Identify;
            doc.Read = true;
            doc.UnSent = false;
            doc.ReadReciept = false;
            doc.DeliveryReceipt = false;
            doc.IsPrivate = doc.Sensitivity == 1;
            doc.FlagIcon = 0;
            doc.Label = -1L;
            doc.IconIndex = 0;
            doc.MessageCodePage = 0;
            doc.Subject = calendar.Summary;
            doc.LastVerbExecuted = "None";
            doc.EntryId = string.Empty;
            doc.ConversationTopic = calendar.Summary;
            doc.InReplyToId = string.Empty;
            doc.IntMsgId = string.Empty;
            doc.MessageHeaders = string.Empty;

            // This will be overwritten by ParsedMeta if it exists
            doc.From = new FromAddressEntry();
            // Without an organizer, From stays a new empty entry; AppointmentData.Organizer below
            // is assigned from doc.From after this point.
            var organizer = calendar.Organizer;
            if (organizer != null)
            {
                doc.From.DisplayName = organizer.DisplayName;
                doc.From.SmtpAdress = organizer.Address;
            }

            SetAttachmentDisplayNames(doc, calendar);

            // IsAllDayEvent is true only when Flags equals exactly AllDayEvent; a null Location
            // becomes an empty string, and both times pass through ToValidatedUniversalTime.
            doc.AppointmentData = new Meta.Appointment
            {
                IsAllDayEvent = (calendar.Flags == AppointmentFlags.AllDayEvent),
                IsRecurring = (calendar.Recurrence != null),
                Organizer = doc.From,
                Location = calendar.Location ?? string.Empty,
                Required = SetCalendarAddressList(calendar.Attendees),
                Optional = SetCalendarAddressList(calendar.OptionalAttendees),
                MeetingStatus = calendar.Status.ToString(),
                EndTime = calendar.EndDate.ToValidatedUniversalTime(),
                StartTime = calendar.StartDate.ToValidatedUniversalTime()
            };

            // If UpdateDates returns false, no metadata date is valid
            // So we piggyback the currently set Sent date
            if (!doc.UpdateDates(calendar.CreatedDate, calendar.LastModifiedDate, DocDateSource.Appointment, false, PstUtil.OutlookNullDateTime))
            {
                // The fallback passes Sent as both the created and the modified date, with
                // DateTime.MinValue instead of the Outlook null date as its sentinel.
                doc.UpdateDates(doc.Sent, doc.Sent, DocDateSource.Appointment, false, DateTime.MinValue);
            }
        }

        /// <summary>
        /// A null or whitespace-only description becomes "", so HasValidContent is false; " Agenda
        /// " is stored as "Agenda" with ContentSize 6.
        /// </summary>
        private static void SetContent(DpsDocument doc, Appointment calendar)
        {
            // Use the appointment body for the content
            doc.Content = calendar.Description?.Trim() ?? string.Empty;
            doc.ContentSize = doc.Content.Length;
            doc.HasValidContent = (doc.ContentSize > 0);
        }

        /// <summary>
        /// PRIORITY "1" gives Importance 2, "5" gives 1, "9" gives 0, and a missing or non-numeric
        /// value keeps the default 3. CLASS values other than the three listed give Sensitivity 3,
        /// while a missing CLASS leaves Sensitivity untouched.
        /// </summary>
        private static void SetParsedCalendarMetadata(DpsEmail doc, Dictionary<string, string> calendarContent)
        {
            // as per https://msdn.microsoft.com/en-us/library/ee219169(v=exchg.80).aspx
            //high	X-PRIORITY: 1
            //normal X-PRIORITY: 3
            //low	X-PRIORITY: 5

            // Set default importance
            doc.Importance = 3;

            if (calendarContent.ContainsKey("PRIORITY"))
            {
                if (int.TryParse(calendarContent["PRIORITY"], out var priority))
                {
                    if (priority < 5)
                    {
                        doc.Importance = 2;
                    }
                    else if (priority > 5)
                    {
                        doc.Importance = 0;
                    }
                    else
                    {
                        doc.Importance = 1;
                    }
                }
            }

            // Set default sensitivity
            if (calendarContent.ContainsKey("CLASS"))
            {
                switch (calendarContent["CLASS"])
                {
                    case "X-PERSONAL":
                        doc.Sensitivity = 0;
                        break;
                    case "PRIVATE":
                        doc.Sensitivity = 1;
                        break;
                    case "CONFIDENTIAL":
                        doc.Sensitivity = 2;
                        break;
                    default:
                        doc.Sensitivity = 3;
                        break;
                }
            }

            // Set the ispivate flag
            if (doc.Sensitivity == 1)
            {
                // Only ever sets IsPrivate to true; any other sensitivity leaves the flag as it
                // was.
                doc.IsPrivate = true;
            }

            // There's no category specific to meetings, use property categories if it exists
            if (calendarContent.ContainsKey("CATEGORIES"))
            {
                // Comma-separated values are rejoined with ";" without trimming, so "Work, Travel"
                // becomes "Work; Travel", and Keywords receives the same string.
                var categories = calendarContent["CATEGORIES"].Split(',');
                doc.Categories = string.Join(";", categories);
                doc.Keywords = doc.Categories;
            }

            // Set received & sent time
            if (!calendarContent.ContainsKey("DTSTAMP"))
            {
                return;
            }

            var dtStamp = calendarContent["DTSTAMP"];
            // Only the exact form "yyyyMMddTHHmmssZ", e.g. "20200101T120000Z", is accepted, with T
            // and Z matched as literal characters; any other form leaves Sent and Received
            // unchanged.
            if (!DateTime.TryParseExact(dtStamp, "yyyyMMddTHHmmssZ", CultureInfo.CurrentCulture,
              DateTimeStyles.None, out var temp))
            {
                return;
            }

            doc.Sent = temp.ToValidatedUniversalTime();
            // Sent and Received both receive the same DTSTAMP value.
            doc.Received = temp.ToValidatedUniversalTime();
        }

        /// <summary>
        /// Requires calendar.Recurrence to be non-null. A daily pattern with interval 2,
        /// DTSTART/DTEND times 09:30 and 10:00 and Occurs 10 yields "every 2 days from 09:30 AM to
        /// 10:00 AM effective &lt;start date&gt; for 10 occurrences".
        /// </summary>
        public static void SetRecurrenceData(DpsEmail doc, Appointment calendar, IReadOnlyDictionary<string, string> calendarContent)
        {
            var recurText = new StringBuilder();
            Aspose.Email.Calendar.Recurrences.RecurrencePattern rp = calendar.Recurrence;
            int interval = rp.Interval;

            if (rp is Aspose.Email.Calendar.Recurrences.DailyRecurrencePattern)
            {
                doc.AppointmentData.RecurrenceType = "Daily";
                CreateDailyRecurrence(recurText, interval);
            }
            else if (rp is Aspose.Email.Calendar.Recurrences.WeeklyRecurrencePattern)
            {
                doc.AppointmentData.RecurrenceType = "Weekly";
                CreateWeeklyRecurrence(recurText, interval, rp as Aspose.Email.Calendar.Recurrences.WeeklyRecurrencePattern);
            }
            else if (rp is Aspose.Email.Calendar.Recurrences.MonthlyRecurrencePattern)
            {
                doc.AppointmentData.RecurrenceType = "Monthly";
                CreateMonthlyRecurrence(recurText, interval, rp as Aspose.Email.Calendar.Recurrences.MonthlyRecurrencePattern);
            }
            else if (rp is Aspose.Email.Calendar.Recurrences.YearlyRecurrencePattern)
            {
                doc.AppointmentData.RecurrenceType = "Yearly";
                CreateYearlyRecurrence(recurText, interval, rp as Aspose.Email.Calendar.Recurrences.YearlyRecurrencePattern);
            }
            else { return; }
            // Reached only for the four recognised pattern types; any other type returns above,
            // leaving RecurrenceType and RecurrencePattern untouched.
            CreateRecurrenceTimes(recurText, calendarContent);
            // An end date takes precedence over an occurrence count; with neither there is no
            // "effective" tail. Both dates use the current culture's short date format.
            if (rp.EndDate != DateTime.MinValue || rp.Occurs > 0)
            {
                recurText.Append(" effective " + calendar.StartDate.ToString("d"));
                recurText.Append(rp.EndDate != DateTime.MinValue ? " until " + rp.EndDate.ToString("d") : $" for {rp.Occurs} occurrences");
            }
            doc.AppointmentData.RecurrencePattern = recurText.ToString();
        }
    }
}
