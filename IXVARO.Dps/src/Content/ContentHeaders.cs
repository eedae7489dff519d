using IXVARO.Dps.Mail.Meta;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace IXVARO.Dps.Content
{
    /// <summary>
    /// Builds the metadata header placed ahead of extracted text, one "Key:\tValue\t\r\n" line per
    /// non-blank field.
    /// </summary>
    public static class ContentHeaders
    {
        private const string ContentHeaderEntryFormat = "{0}:\t{1}\t\r\n";

        /// <summary>
        /// A form feed on its own line separates the header from the content so the boundary can be
        /// found again later.
        /// </summary>
        public const string ContentHeaderDelim = "\r\n\u000C\r\n";

        public const string MinimalHeaderDelim = "\r\n";

        /// <summary>
        /// Null or empty content gives just the header and delimiter; a null header gives only the
        /// delimiter.
        /// </summary>
        public static string AddHeaderToContent(string content, string header, bool useContentDelimiter = true)
        {
            var concatHeaderDelim = ConcatHeaderDelim(header, useContentDelimiter);
            if (!string.IsNullOrEmpty(content))
            {
                return content.Insert(0, concatHeaderDelim);
            }

            return concatHeaderDelim;
        }

        /// <summary>
        /// Writes header and delimiter as UTF-8, then copies the content from its current position.
        /// </summary>
        public static void AddHeaderToContentFile(FileStream outputStream, FileStream contentStream, string header, bool useContentDelimiter = true)
        {
            var concatHeaderDelim = ConcatHeaderDelim(header, useContentDelimiter);
            var bytes = System.Text.Encoding.UTF8.GetBytes(concatHeaderDelim);
            outputStream.Write(bytes, 0, bytes.Length);
            contentStream.CopyTo(outputStream);
        }

        public static string GetContentHeaders(DpsDocument doc)
        {
            var headers = new StringBuilder();
            AppendIfNotNullOrWhiteSpace(headers, "Application", doc.Program);
            AppendIfNotNullOrWhiteSpace(headers, "Author", doc.Author);
            AppendIfNotNullOrWhiteSpace(headers, "Last Author", doc.LastAuthor);
            AppendIfGreaterThanZero(headers, "Revision", doc.Revision);
            AppendIfNotNullOrWhiteSpace(headers, "Title", doc.Title);
            AppendIfNotNullOrWhiteSpace(headers, "Company", doc.Company);
            AppendIfNotNullOrWhiteSpace(headers, "Subject", doc.Subject);
            AppendIfNotNullOrWhiteSpace(headers, "Comments", doc.Comments);
            AppendIfNotNullOrWhiteSpace(headers, "Keywords", doc.Keywords);
            AppendIfNotNullOrWhiteSpace(headers, "Category", doc.Categories);
            return headers.ToString();
        }

        public static string GetContentHeaders(DpsEmail email)
        {
            var headers = new StringBuilder();
            AppendIfNotNullOrWhiteSpace(headers, "Message Class", email.MessageClass);

            var basic = new Standard(email);
            // The mapping decides which type-specific field set goes after the message class line;
            // unmatched classes get the standard fields only.
            var messageClass = DpsEmail.GetMessageClassMapping(email.MessageClass);
            if (messageClass == MessageClassMappings.Task)
            {
                // The "F" and false arguments are passed the same way for every item type.
                WriteAllHeaders(Headers.GetHeaders(basic, email.TaskData, false, "F"), headers);
            }
            else if (messageClass == MessageClassMappings.Contact)
            {
                WriteAllHeaders(Headers.GetHeaders(basic, email.ContactData, false, "F"), headers);
            }
            else if (messageClass == MessageClassMappings.Journal)
            {
                WriteAllHeaders(Headers.GetHeaders(basic, email.JournalData, false, "F"), headers);
            }
            else if (messageClass.IsAppointment())
            {
                WriteAllHeaders(Headers.GetHeaders(basic, email.AppointmentData, false, "F"), headers);
            }
            else if (messageClass == MessageClassMappings.Account)
            {
                WriteAllHeaders(Headers.GetHeaders(basic, email.AccountData, false, "F"), headers);
            }
            else if (messageClass == MessageClassMappings.Rule)
            {
                WriteAllHeaders(Headers.GetHeaders(basic, email.RuleData, false, "F"), headers);
            }
            else if (messageClass == MessageClassMappings.Group)
            {
                WriteAllHeaders(Headers.GetHeaders(basic, email.GroupData, false, "F"), headers);
            }
            else
            {
                WriteAllHeaders(Headers.GetHeaders(basic, null, false, "F"), headers);
            }

            WriteSharedHeaders(email, headers);
            return headers.ToString();
        }

        /// <summary>
        /// Returns the offset where content begins after the header delimiter, or 0 if none is
        /// found in the first ten lines.
        /// </summary>
        public static long FindHeaderDelimiterOffsetInTextFile(string filePath)
        {
            //account for newlines
            var delimiterOffset = 3;
            var text = File.ReadLines(filePath).Take(10);
            // Only ten lines are searched, so a header longer than that is never found and 0 is
            // returned.
            var contentText = string.Join(MinimalHeaderDelim, text) + MinimalHeaderDelim;
            var headerIndex = contentText.IndexOf(ContentHeaderDelim, StringComparison.Ordinal);
            if (headerIndex > -1)
            {
                return delimiterOffset + headerIndex + ContentHeaderDelim.Length;
            }

            return 0;
        }

        private static void WriteAllHeaders(System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> source, StringBuilder target)
        {
            foreach (var pair in source)
            {
                AppendIfNotNullOrWhiteSpace(target, pair.Key, pair.Value);
            }
        }

        private static void WriteSharedHeaders(DpsEmail email, StringBuilder headers)
        {
            // Normal importance is left out, so only unusual values produce a line.
            if (email.Importance == Importance.High || email.Importance == Importance.Low)
            {
                AppendIfNotNullOrWhiteSpace(headers, "Importance", email.ImportanceString);
            }

            // Emits only when Sensitivity lies strictly between Private and Normal in the enum's
            // order; values equal to either bound are skipped.
            if (email.Sensitivity < Sensitivity.Normal && email.Sensitivity > Sensitivity.Private)
            {
                AppendIfNotNullOrWhiteSpace(headers, "Sensitivity", email.SensitivityString);
            }

            // Zero and negative labels produce no line.
            if (email.Label > 0)
            {
                AppendIfNotNullOrWhiteSpace(headers, "Label", email.Label.ToString());
            }

            if (email.IsPrivate)
            {
                AppendIfNotNullOrWhiteSpace(headers, "Private", "True");
            }

            if (!string.IsNullOrWhiteSpace(email.Categories))
            {
                AppendIfNotNullOrWhiteSpace(headers, "Categories", email.Categories);
            }
        }

        private static void AppendIfNotNullOrWhiteSpace(StringBuilder target, string key, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                target.AppendFormat(ContentHeaderEntryFormat, key, value);
            }
        }

        private static void AppendIfGreaterThanZero(StringBuilder target, string key, long value)
        {
            if (value > 0)
            {
                target.AppendFormat(ContentHeaderEntryFormat, key, value.ToString());
            }
        }

        private static string ConcatHeaderDelim(string header, bool useContentDelimiter = true)
        {
            // The delimiter is always added, even when the header is empty.
            return $"{(!string.IsNullOrEmpty(header) ? header : string.Empty)}{(useContentDelimiter ? ContentHeaderDelim : MinimalHeaderDelim)}";
        }
    }
}
