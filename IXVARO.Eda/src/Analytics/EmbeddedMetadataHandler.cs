/*
 * Prepares document text around header blocks. It removes a leading metadata header block from
 * extracted text when one seems present, and builds tab-separated "Name:\tvalue" email header
 * lines. Those lines are either put in front of a body or returned alone for export. A null email
 * leaves the text unchanged or yields an empty header string.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Util;
using IXVARO.EdaData.Emails;

namespace IXVARO.Eda.Analytics
{
    class EmbeddedMetadataHandler
    {
        internal string StripMetadataHeaders(string text, bool legacyHeaders)
        {
            // Stripping is tried only when the caller asks for legacy header handling and the text
            // looks like it begins with a header block.
            if (legacyHeaders && GuessIfHeadersPresent(text))
            {
                text = StripHeaderBlock(text);
            }
            return text;
        }

        /// <summary>
        /// Without Multiline, ^ anchors to the start of the string, so the text itself must begin
        /// with something like "Title:\tReport\t": a name of word characters or spaces, a colon, a
        /// tab, a value and another tab.
        /// </summary>
        private static readonly Regex _headerFormatRegex = new Regex(@"^[\w ]+:\t[^\t]+\t",
            RegexOptions.Compiled);
        private static readonly string[] _headerNames = new[] {
            "Application", "Author", "Last Author", "Revision", "Title", "Company", "Subject", "Comments", "Keywords", "Category",
            "Message Class", "Sender", "Subject", "Sent", "Attachments",
            "Author", "Name", "Server", "Login", "Protocol",
            "Organizer", "Location", "Recurrence", "Recurrence Pattern",
            "Type", "Status", "Required", "Optional", "Resources", "Transparency",
            "Full Name", "Job Title", "Department", "Manager", "Company", "Office Location",
                "Government Id", "Customer Id", "Business Home Page", "Business Address", "Home Address", "Other Address", "Company Phone", "Business", "Business2", "Assistant", "Home", "Home2", "Mobile", "Business Fax", "Home Fax", "E-Mail", "E-Mail2", "E-Mail3", "IM Address",
                "Birthday", "Anniversary", "Spouse", "Assistant Name", "Personal Home Page", 
            "Name", "Description", "Owner", "Type", "Entry Type", "Entry Type Description", "Enabled", "Conditions", "Actions", "Exceptions",
            "Team Task", "Type", "Status", "Priority", "Percent Complete", "Total Work", "Actual Work", "Delegation State",
                "Delegator", "Owner", "Ownership", "Companies"
        };

        private static bool GuessIfHeadersPresent(string text)
        {
            // Both tests must pass: the layout must match, and the text must start with one of the
            // known header names.
            return (_headerFormatRegex.IsMatch(text)) &&
                   _headerNames.Any(text.StartsWith);
        }

        private static string StripHeaderBlock(string text)
        {
            // The header block is taken to end at CR LF form-feed CR LF. Substring keeps that
            // separator, and Trim then removes it, because form feed counts as white space. If no
            // separator is found, the text is returned as it was.
            int idx = text.IndexOf("\r\n\f\r\n", StringComparison.Ordinal);
            if (idx >= 0)
            {
                text = text.Substring(idx).Trim();
            }
            return text;
        }

        internal string AppendEmailHeaders(string text, BasicEmailInfo email)
        {
            if (email != null)
            {
                var headers = new StringBuilder();

                // Each header line has the form "Name:\tvalue\r\n". CC and BCC lines appear only
                // when they have a value.
                headers.AppendFormat("From:\t{0}\r\n", email.From);
                headers.AppendFormat("Sent:\t{0}\r\n", email.Sent);
                headers.AppendFormat("To:\t{0}\r\n", email.To);

                if (!String.IsNullOrEmpty(email.Cc))
                {
                    headers.AppendFormat("CC:\t{0}\r\n", email.Cc);
                }
                if (!String.IsNullOrEmpty(email.Bcc))
                {
                    headers.AppendFormat("BCC:\t{0}\r\n", email.Bcc);
                }

                headers.AppendFormat("Subject:\t{0}\r\n", email.Subject);
                headers.AppendFormat("Attachments:\t{0}\r\n", email.Attachments);
                
                // The blank line separates the header block from the body that follows.
                headers.AppendLine();
                headers.Append(text);

                text = headers.ToString();
            }      
            return text;
        }

        internal string GetDocumentHeaderText(Eda.Processes.Export.ExportDocument doc)
        {
            return String.Empty;
        }

        internal string GetEmailHeaderText(Eda.Processes.Export.ExportDocument email, string timeZoneId)
        {
            var headers = new StringBuilder();

            if (email != null)
            {
                headers.AppendFormat("From:\t{0}\r\n", email.From);
                // Sent is converted from UTC to the given time zone and written in the "F" full
                // date/time pattern. An empty string is written when there is no value.
                headers.AppendFormat("Sent:\t{0}\r\n", email.Sent.HasValue ? email.Sent.Value.UtcToTimeZone(timeZoneId).ToString("F") : "");
                headers.AppendFormat("To:\t{0}\r\n", email.To);

                if (!String.IsNullOrEmpty(email.CC))
                {
                    headers.AppendFormat("CC:\t{0}\r\n", email.CC);
                }
                if (!String.IsNullOrEmpty(email.BCC))
                {
                    headers.AppendFormat("BCC:\t{0}\r\n", email.BCC);
                }

                headers.AppendFormat("Subject:\t{0}\r\n", email.EmailSubject);
                // Unlike AppendEmailHeaders, which always writes an Attachments line, this one is
                // left out when the value is blank.
                if (!String.IsNullOrWhiteSpace(email.Attach))
                {
                    headers.AppendFormat("Attachments:\t{0}\r\n", email.Attach);
                }
            }         

            return headers.ToString();
        }
    }
}
