/*
 * The standard header fields of an email (sender, recipients, subject, attachments and sent time)
 * copied from a DpsEmail and reported under display names. Headers uses this container on its own
 * or mixed with extended metadata.
 */
using System;
using System.Collections.Generic;

namespace IXVARO.Dps.Mail.Meta
{
    public class Standard : MetaContainerBase
    {
        public string From { get; set; }
        public string To { get; set; }
        public string Cc { get; set; }
        public string Bcc { get; set; }
        public string Subject { get; set; }
        public string Attachments { get; set; }
        public DateTime Sent { get; set; }

        /// <summary>
        /// Missing address objects become empty strings; Subject and Attachments are copied as they
        /// are and may be null.
        /// </summary>
        internal Standard(DpsEmail email)
            : this()
        {
            From = email.From != null ? email.From.ToString() : "";
            To = email.To != null ? email.To.ToString() : "";
            Cc = email.Cc != null ? email.Cc.ToString() : "";
            Bcc = email.Bcc != null ? email.Bcc.ToString() : "";
            Subject = email.Subject;
            Attachments = email.DisplayAttachments;
            Sent = email.Sent;
        }

        /// <summary>
        /// Sent keeps DateTime.MinValue, so it is not reported until it is set.
        /// </summary>
        public Standard()
        {
            From = "";
            To = "";
            Cc = "";
            Bcc = "";
            Subject = "";
            Attachments = "";
        }

        public override Dictionary<string, string> GetFields(bool includeTimeStamps, string dateTimeFormat = DefaultDateTimeFormat)
        {
            return GetFields(this, includeTimeStamps, dateTimeFormat);
        }

        /// <summary>
        /// The key names differ from the property names: From is reported as "Sender" and To as
        /// "Recipient".
        /// </summary>
        public static Dictionary<string, string> GetFields(Standard email, bool includeTimeStamps, string dateTimeFormat = DefaultDateTimeFormat)
        {
            var fields = new Dictionary<string, string>();

            AddIfNotNullOrWhiteSpace(fields, "Sender", email.From);

            if (includeTimeStamps)
            {
                // Sent appears only when timestamps are requested and the date is set.
                AddIfDateIsValid(fields, "Sent", email.Sent, dateTimeFormat);
            }

            AddIfNotNullOrWhiteSpace(fields, "Recipient", email.To);
            AddIfNotNullOrWhiteSpace(fields, "Cc", email.Cc);
            AddIfNotNullOrWhiteSpace(fields, "Bcc", email.Bcc);
            AddIfNotNullOrWhiteSpace(fields, "Subject", email.Subject);
            AddIfNotNullOrWhiteSpace(fields, "Attachments", email.Attachments);

            return fields;
        }
    }
}
