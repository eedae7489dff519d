/*
 * Builds the ordered list of header name/value pairs shown for a mail item, from its standard
 * fields and an optional extended container.
 */
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Dps.Mail.Meta
{
    public static class Headers
    {
        public static IList<KeyValuePair<string, string>> GetHeaders(
            Standard standard,
            MetaContainerBase extended,
            bool includeTimeStamps,
            string dateTimeFormat = MetaContainerBase.DefaultDateTimeFormat)
        {
            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

            var isAppointment = extended is Appointment;
            var isTask = extended is Task;
            var isJournal = extended is Journal;

            // For an appointment, task or journal, chosen standard fields frame the extended
            // fields: Sender, Subject and Sent (appointments only) come first, and Attachments
            // comes last.
            if (isAppointment || isTask || isJournal)
            {
                var fields = standard.GetFields(includeTimeStamps, dateTimeFormat);

                if (isAppointment)
                {
                    AddFieldIfExists(fields, headers, "Sender");
                }

                AddFieldIfExists(fields, headers, "Subject");

                if (isAppointment)
                {
                    AddFieldIfExists(fields, headers, "Sent");
                }

                // The extended fields are added in the order their dictionary enumerates them.
                headers.AddRange(extended.GetFields(includeTimeStamps, dateTimeFormat).ToList());

                AddFieldIfExists(fields, headers, "Attachments");
            }
            else if (extended != null)
            {
                // Any other extended container replaces the standard fields entirely.
                headers = extended.GetFields(includeTimeStamps, dateTimeFormat).ToList();
            }
            else
            {
                // Without an extended container, standard must be non-null.
                headers = standard.GetFields(includeTimeStamps, dateTimeFormat).ToList();
            }

            return headers;
        }

        /// <summary>
        /// A key missing from the source is skipped, so absent or blank standard fields produce no
        /// header.
        /// </summary>
        private static void AddFieldIfExists(IDictionary<string, string> source, IList<KeyValuePair<string, string>> target, string key)
        {
            var valueContainer = "";
            if (source.TryGetValue(key, out valueContainer))
            {
                target.Add(new KeyValuePair<string, string>(key, valueContainer));
            }
        }
    }
}
