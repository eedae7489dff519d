/*
 * Splits one email document into a chain of messages, one per header block it can recognize in the
 * text. The public Parse first checks the first 1024 characters for any header keyword, then
 * strips HTML, any MIME tail, question marks and leading '>' quote marks before scanning. The
 * private Parse walks the text with StringScanner positions handed back through out and ref
 * parameters, finding header blocks with ParseHeader and quotation lines with
 * ParseQuotationHeader. A header block counts only when it holds at least three distinct field
 * types, and the lines between header blocks become message bodies. The messages are collected on
 * a stack and rebuilt so that the first one found holds the next one, and so on to the end.
 */
using ZalsaRen.Analytics.EmailThreading.Data;
using ZalsaRen.Analytics.EmailThreading.Objects;
using ZalsaRen.Analytics.EmailThreading.Parsing;
using static ZalsaRen.Analytics.EmailThreading.Parsing.MessageGrammar;
using ZalsaRen.Analytics.EmailThreading.Parsing.ParseTree;
using ZalsaRen.Analytics.EmailThreading.Processing.Ingestion;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Threader;

namespace ZalsaRen.Analytics.EmailThreading.Processing.Parsing
{
    /// <summary>
    /// Every field and helper is static and read-only once the static constructor has run, so
    /// instances carry no state of their own.
    /// </summary>
    public class MessageParsingEngine : IMessageParsingEngine
    {
        /// <summary>
        /// Anchored at the start and not Multiline, so only one leading tag is removed: "RE: FW:
        /// Budget" becomes "FW: Budget" after ParseSubject trims it.
        /// </summary>
        private static readonly Regex SubjectTagRegex =
            new Regex("^(re|fw|fwd):", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Used to reject a quotation-header candidate whose text still contains a closing tag such
        /// as "&lt;/div&gt;".
        /// </summary>
        private static readonly Regex ClosingTagRegex = new Regex(@"</\w+>", RegexOptions.Compiled);

        /// <summary>
        /// Flat list of every keyword, used only for the cheap substring test in
        /// ContainsMessageHeaderFields.
        /// </summary>
        private static readonly string[] headers;
        /// <summary>
        /// Keywords grouped by their first character so that TryGetHeaderType only compares input
        /// against keywords sharing that letter; 'd' maps to "date:", "date sent:" and "date
        /// received:".
        /// </summary>
        private static readonly Dictionary<char, KeyValuePair<string, FieldType>[]> FieldHeaderLookup;
        /// <summary>
        /// Collapses any run of whitespace, newlines included, into one space.
        /// </summary>
        private static readonly Regex Cleaner = new Regex(@"\s+", RegexOptions.Compiled);
        /// <summary>
        /// Multiline makes ^ match at every line start, so "&gt; &gt; -----Original Message-----"
        /// loses its "&gt; &gt; " prefix; leading spaces are removed along with the brackets.
        /// </summary>
        private static readonly Regex LeadingBracketRegex = new Regex("^[> ]+", RegexOptions.Compiled | RegexOptions.Multiline);

        /// <summary>
        /// Builds both lookup tables once, before any parsing runs.
        /// </summary>
        static MessageParsingEngine()
        {
            // Keys are lowercase because matching lowercases the input. Apart from "please respond
            // to", each one ends in ':', so no key is a prefix of another. Keys mapped to
            // FieldType.None are still recognized, but ReadHeaderField returns null for them,
            // which ends the header block at that line.
            var fieldHeaders = new[]
            {
                new KeyValuePair<string, FieldType>("author:", FieldType.Sender),
                new KeyValuePair<string, FieldType>("from:", FieldType.Sender),
                new KeyValuePair<string, FieldType>("sender:", FieldType.Sender),
                new KeyValuePair<string, FieldType>("to:", FieldType.Recipient),
                new KeyValuePair<string, FieldType>("recipient:", FieldType.Recipient),
                new KeyValuePair<string, FieldType>("cc:", FieldType.Copyee),
                new KeyValuePair<string, FieldType>("bcc:", FieldType.BlindCopyee),
                new KeyValuePair<string, FieldType>("subject:", FieldType.Subject),
                new KeyValuePair<string, FieldType>("date:", FieldType.Date),
                new KeyValuePair<string, FieldType>("sent:", FieldType.Date),
                new KeyValuePair<string, FieldType>("date sent:", FieldType.Date),
                new KeyValuePair<string, FieldType>("received:", FieldType.Date),
                new KeyValuePair<string, FieldType>("date received:", FieldType.Date),
                new KeyValuePair<string, FieldType>("attach:", FieldType.Attachment),
                new KeyValuePair<string, FieldType>("attachment:", FieldType.Attachment),
                new KeyValuePair<string, FieldType>("attachments:", FieldType.Attachment),
                new KeyValuePair<string, FieldType>("attachment(s):", FieldType.Attachment),
                new KeyValuePair<string, FieldType>("importance:", FieldType.None),
                new KeyValuePair<string, FieldType>("sensitivity:", FieldType.None),
                new KeyValuePair<string, FieldType>("please respond to", FieldType.ReplyTo)
            };

            // A temporary list per letter, turned into arrays below; each group keeps the order of
            // the array above.
            var groupedHeaders = new Dictionary<char, List<KeyValuePair<string, FieldType>>>();
            foreach (var fieldHeader in fieldHeaders)
            {
                char firstChar = fieldHeader.Key[0];
                List<KeyValuePair<string, FieldType>> group;
                if (!groupedHeaders.TryGetValue(firstChar, out group))
                {
                    group = new List<KeyValuePair<string, FieldType>>();
                    groupedHeaders.Add(firstChar, group);
                }
                group.Add(fieldHeader);
            }

            FieldHeaderLookup = new Dictionary<char, KeyValuePair<string, FieldType>[]>();
            foreach (var pair in groupedHeaders)
            {
                FieldHeaderLookup.Add(pair.Key, pair.Value.ToArray());
            }

            headers = fieldHeaders.Select(x => x.Key).ToArray();
        }

        // ========================================
        // Header parsing
        // ========================================

        private static FromField ParseSender(StringScanner line)
        {
            var sender = SenderFieldParser.Parse(line.Trim(), out line);

            if (sender != null)
            {
                DateTime time;

                var nameSet = GetNameSet(sender);

                if (!TryGetDateTime(sender, out time))
                {
                    return new FromField(nameSet, null);
                }
                else
                {
                    return new FromField(nameSet, time);
                }
            }
            return null;
        }

        private static HeaderField ParseReplyTo(StringScanner line)
        {
            var sender = SenderFieldParser.Parse(line.Trim(), out line);

            if (sender != null)
            {
                var nameSet = GetNameSet(sender);

                return new ReplyToField(nameSet);
            }
            return null;
        }

        private static ToField ParseRecipients(StringScanner line)
        {
            var people = GetPeople(line.Trim());
            return new ToField(people);
        }

        private static CcField ParseCc(StringScanner line)
        {
            var people = GetPeople(line.Trim());
            return new CcField(people);
        }

        private static BccField ParseBcc(StringScanner line)
        {
            var people = GetPeople(line.Trim());
            return new BccField(people);
        }

        /// <summary>
        /// PersonListParser yields a tree with one "person" child per listed recipient, and each
        /// becomes a NameSet.
        /// </summary>
        private static IEnumerable<NameSet> GetPeople(StringScanner line)
        {
            return PersonListParser.Parse(line.Trim(), out line)
                .GetChildren("person")
                .Select(GetNameSet);
        }

        private static NameSet GetNameSet(ParseNode node)
        {
            // The name is null when the node has neither a distinguished name nor a name, and the
            // address is null when it has no address child.
            return new NameSet(GetNameOrDistinguishedName(node), GetAddress(node));
        }

        /// <summary>
        /// A distinguished name takes precedence over a plain name when the grammar produced both.
        /// </summary>
        private static string GetNameOrDistinguishedName(ParseNode node)
        {
            var distinguishedName = node.GetChild("distinguishedName");

            if (distinguishedName != null)
            {
                return GetDistinguishedName(distinguishedName);
            }

            node = node.GetChild("name");

            if (node != null)
            {
                return GetName(node);
            }
            return null;
        }

        /// <summary>
        /// Rebuilds a display name from its parts: an inverted name "Smith" with parts "John" and
        /// initial "A" gives "Smith, John A.".
        /// </summary>
        private static string GetName(ParseNode node)
        {
            var nameParts = new List<string>();

            var invertedName = node.GetChild("invertedName");

            if (invertedName != null)
            {
                nameParts.Add(invertedName.GetChild("namePart")
                        .FindTokenAndGetText() + ",");
            }

            // Parts without text come back null from GetNamePart and are filtered out, so they add
            // no extra spaces.
            nameParts.AddRange(node.GetChild("nameList")
                .GetChildren("namePart")
                .Select(GetNamePart).Where(x => !string.IsNullOrEmpty(x)));

            return string.Join(" ", nameParts);
        }

        private static string GetDistinguishedName(ParseNode node)
        {
            // Each name inside the distinguished name is rendered by GetName, and the results are
            // joined with single spaces.
            return string.Join(" ", node.GetChildren("name").Select(GetName));
        }

        /// <summary>
        /// An initial gets a trailing period so that "A" reads as "A."; a part with no nameText
        /// yields null.
        /// </summary>
        private static string GetNamePart(ParseNode node)
        {
            var namePart = node.GetChild("nameText");
            if (namePart == null)
            {
                return null;
            }

            if (node.GetChild("initial") != null)
            {
                return namePart.FindTokenAndGetText() + ".";
            }
            return namePart.FindTokenAndGetText();
        }

        private static string GetAddress(ParseNode node)
        {
            node = node.GetChild("address");

            if (node == null)
            {
                return null;
            }

            // A null domain concatenates as an empty string, so an address without a domain comes
            // out as "jdoe@".
            return GetLocalPart(node) + "@" + GetDomain(node);
        }

        private static string GetLocalPart(ParseNode node)
        {
            return node.GetChild("localPartText").FindTokenAndGetText();
        }

        private static string GetDomain(ParseNode node)
        {
            node = node.GetChild("domain");

            if (node == null)
            {
                return null;
            }

            // Domain labels are rejoined with dots, so "mail", "example" and "com" give
            // "mail.example.com".
            return string.Join(".", node.GetChildren("domainText")
                .Select(x => x.FindTokenAndGetText()));
        }

        private static DateField ParseDate(StringScanner line)
        {
            // Only the text of the current line is parsed; ParseDateField has already cut it to
            // one line.
            var date = DateParser.Parse(line.Trim(), out line);

            if (date != null)
            {
                return new DateField(GetDateTime(date));
            }
            return null;
        }

        /// <summary>
        /// Reports false, with value left at DateTime.MinValue, when the sender line has no
        /// datetime child or when building the date throws. GetAmbiguousDate and int.Parse can
        /// throw exceptions that GetDateTime does not catch itself.
        /// </summary>
        private static bool TryGetDateTime(ParseNode node, out DateTime value)
        {
            node = node.GetChild("datetime");

            value = DateTime.MinValue;

            if (node == null)
            {
                return false;
            }

            try
            {
                value = GetDateTime(node);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a DateTime from the parse tree's date and time parts; missing hour, minute or
        /// second parts count as 0 through GetNumericTerm.
        /// </summary>
        private static DateTime GetDateTime(ParseNode node)
        {
            int year, month, day;
            GetDate(node, out year, out month, out day);

            int hour = GetHour(node);

            // Converts a 12-hour clock to 24-hour: "3 pm" gives 15. "12 pm" stays 12, and "12 am"
            // gives 0.
            if (hour < 12 && IsPmTime(node))
            {
                hour += 12;
            }
            else if (hour == 12 && node.GetChild("amPm") != null && !IsPmTime(node))
            {
                hour = 0;
            }

            int minute = GetMinute(node);
            int second = GetSecond(node);
            DateTimeKind kind = GetTimeZone(node);

            // Repairs a likely day-month mix-up: month 25 with day 3 becomes month 3, day 25. When
            // both values are above 12, nothing is swapped and the constructor below rejects the
            // date.
            if (month > 12 && day <= 12)
            {
                int swap = month;
                month = day;
                day = swap;
            }

            // Any out-of-range part, such as month 0 from an unknown month name or day 0 from a
            // missing day, lands in the catch below.
            try
            {
                DateTime timestamp = new DateTime(year, month, day, hour, minute, second, kind);
                return timestamp;
            }
            catch (ArgumentOutOfRangeException)
            {
                //This is a valid case when generating the date -> the parser might be
                //wrong about mm/dd ordering.
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// An ambiguous all-numeric date is resolved from its numbers; otherwise the year, month
        /// and day each come from their own named child.
        /// </summary>
        private static void GetDate(ParseNode node, out int year, out int month, out int day)
        {
            var ambiguousDate = node.GetChild("ambiguousDate");

            if (ambiguousDate != null)
            {
                GetAmbiguousDate(ambiguousDate.GetChildren("number").Select(x => int.Parse(x.FindTokenAndGetText())).ToArray(), out year, out month, out day);
            }
            else
            {
                year = GetYear(node);
                month = GetMonth(node);
                day = GetDay(node);
            }
        }

        /// <summary>
        /// The order is chosen from the first number. Above 31 it must be a year (year, month,
        /// day). Above 12 it must be a day (day, month, year). Otherwise month-first order is
        /// assumed, so terms 4, 5 and 7 give month 4 and day 5. Any count other than three throws.
        /// </summary>
        private static void GetAmbiguousDate(IList<int> terms, out int year, out int month, out int day)
        {
            if (terms.Count != 3)
            {
                throw new ArgumentException("Need three terms in a date");
            }

            if (terms[0] > 31)
            {
                year = GetYear(terms[0]);
                month = terms[1];
                day = terms[2];
            }
            else if (terms[0] > 12)
            {
                day = terms[0];
                month = terms[1];
                year = GetYear(terms[2]);
            }
            else
            {
                month = terms[0];
                day = terms[1];
                year = GetYear(terms[2]);
            }
        }

        private static int GetYear(ParseNode node)
        {
            return GetYear(GetNumericTerm(node.GetChild("year")));
        }

        /// <summary>
        /// A two-digit year v becomes 2000+v, or 1900+v when 2000+v would be later than the current
        /// year. Values of 100 and above are kept as they are.
        /// </summary>
        private static int GetYear(int year)
        {
            if (year < 100)
            {
                year += 2000;
                if (year > (DateTime.Now.Year))
                {
                    year -= 100;
                }
            }
            return year;
        }

        private static int GetMonth(ParseNode node)
        {
            var longMonth = node.GetChild("longMonth");

            if (longMonth == null)
            {
                return GetNumericTerm(node.GetChild("monthNumber"));
            }

            return GetLongMonth(longMonth);
        }

        /// <summary>
        /// Accepts full English month names and their three-letter forms in any case; anything else
        /// yields 0, which later makes the date invalid.
        /// </summary>
        private static int GetLongMonth(ParseNode longMonth)
        {
            switch (longMonth.FindTokenAndGetText().ToLower())
            {
                case "jan":
                case "january":
                    return 1;
                case "feb":
                case "february":
                    return 2;
                case "mar":
                case "march":
                    return 3;
                case "apr":
                case "april":
                    return 4;
                case "may":
                    return 5;
                case "jun":
                case "june":
                    return 6;
                case "jul":
                case "july":
                    return 7;
                case "aug":
                case "august":
                    return 8;
                case "sep":
                case "september":
                    return 9;
                case "oct":
                case "october":
                    return 10;
                case "nov":
                case "november":
                    return 11;
                case "dec":
                case "december":
                    return 12;
                default:
                    return 0;
            }
        }

        private static int GetDay(ParseNode node)
        {
            return GetNumericTerm(node.GetChild("dayNumber"));
        }

        private static int GetHour(ParseNode node)
        {
            return GetNumericTerm(node.GetChild("hour"));
        }

        private static bool IsPmTime(ParseNode node)
        {
            var amPm = node.GetChild("amPm");
            if (amPm == null)
            {
                return false;
            }

            // Only "pm" in any case counts as afternoon; any other amPm text is treated as
            // morning.
            return string.Compare(amPm.FindTokenAndGetText(), "pm", StringComparison.OrdinalIgnoreCase) == 0;
        }

        private static int GetMinute(ParseNode node)
        {
            return GetNumericTerm(node.GetChild("minute"));
        }

        private static int GetSecond(ParseNode node)
        {
            return GetNumericTerm(node.GetChild("second"));
        }

        /// <summary>
        /// A missing node or text that is not a number both give 0, because TryParse leaves value
        /// at 0 on failure.
        /// </summary>
        private static int GetNumericTerm(ParseNode term)
        {
            int value = 0;
            if (term != null)
            {
                int.TryParse(term.FindTokenAndGetText(), out value);
            }
            return value;
        }

        /// <summary>
        /// Only a "utc" marker is recognized; every other date is marked Local, and no offset is
        /// applied.
        /// </summary>
        private static DateTimeKind GetTimeZone(ParseNode node)
        {
            var utc = node.GetChild("utc");
            if (utc != null)
            {
                return DateTimeKind.Utc;
            }

            return DateTimeKind.Local;
        }

        private static AttachmentsField ParseAttachments(StringScanner line)
        {
            // Splits on commas and semicolons and trims each name: "a.pdf; b.doc," yields "a.pdf"
            // and "b.doc".
            return new AttachmentsField(line.ToString().Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()));
        }

        private static SubjectField ParseSubject(StringScanner line)
        {
            var subject = line.ToString().Trim();
            subject = SubjectTagRegex.Replace(subject, "");

            return new SubjectField(subject.Trim());
        }

        // ========================================
        // Quoted header parsing
        // ========================================

        private static Header ParseQuotationHeader(StringScanner line, out StringScanner newPosition)
        {
            // The out value of ReadToEndOfField is overwritten here by its return value, the span
            // of up to five lines that the grammar will see.
            newPosition = ReadToEndOfField(line.ConsumeWhitespace(), out newPosition, 5);

            var node = QuotationHeaderParser.Parse(newPosition, out newPosition);

            if (node == null || ContainsXmlClosingTag(newPosition))
            {
                newPosition = line;
                return null;
            }

            // On success, reading resumes at the end of the line where the quotation grammar
            // stopped.
            newPosition = newPosition.RemoveEndpoint().ReadToEndOfLine();

            return GetHeader(node);
        }

        private static bool ContainsXmlClosingTag(StringScanner scanner)
        {
            return ClosingTagRegex.IsMatch(scanner.ToString());
        }

        /// <summary>
        /// Consumes whatever IgnoreHeaderParser matches at this position and discards the parse
        /// result, returning only the new position.
        /// </summary>
        private static StringScanner BurnIgnoreHeader(StringScanner line)
        {
            IgnoreHeaderParser.Parse(line, out line);
            return line;
        }

        /// <summary>
        /// Turns a quotation-header tree into a Header holding at most a sender, without a time,
        /// and a date. An "ignoreContentHeader" match yields null, which then counts as no
        /// quotation header.
        /// </summary>
        private static Header GetHeader(ParseNode node)
        {
            if (node.GetChild("ignoreContentHeader") != null)
            {
                return null;
            }

            var rVal = new Header();

            node = node.GetChild("dontIgnoreContentHeader");

            if (node != null)
            {
                var person = node.GetChild("person");

                if (person != null)
                {
                    rVal.Add(new FromField(GetNameSet(person), null));
                }

                var dateTime = node.GetChild("datetime");

                if (dateTime != null)
                {
                    rVal.Add(new DateField(GetDateTime(dateTime)));
                }
            }

            return rVal;
        }

        /// <summary>
        /// Returns null when none of the keywords appears in the first 1024 characters, or when no
        /// valid header starts within the first eleven lines the scan tries. docText must not be
        /// null.
        /// </summary>
        public Message Parse(string docId, string docText)
        {
            //First pass on scanner - check to see that the text contains at least one of our required fields.
            //Logically we can't get a thread out of this doc if there isn't a header.
            if (!ContainsMessageHeaderFields(docText.Substring(0, Math.Min(docText.Length, 1024))))
            {
                return null;
            }

            // HTML is removed before the MIME cut so that the marker can be found in the plain
            // text. Question marks and leading '>' marks go last, just before scanning.
            string text = StripLeadingAngleBrackets(StripQuestionMarks(StripMime(StripHtml(docText))));

            // Up to ten non-header lines may come before the first header.
            return Parse(docId, new StringScanner(text), null, 10);
        }

        /// <summary>
        /// Plain substring matching anywhere in the lowercased text, so "to:" inside "go to: page"
        /// is enough to pass.
        /// </summary>
        private bool ContainsMessageHeaderFields(string docText)
        {
            docText = docText.ToLowerInvariant();
            foreach (string header in headers)
            {
                if (docText.Contains(header))
                {
                    return true;
                }
            }

            return false;
        }

        private static string StripLeadingAngleBrackets(string text)
        {
            //Trying to eliminate stuff like this
            //> > -----Original Message-----
            if (text.Contains("\n>"))
            {
                text = LeadingBracketRegex.Replace(text, "");
            }
            return text;
        }

        private static string StripQuestionMarks(string text)
        {
            // A one-for-one character swap, so the text length and positions stay the same.
            return text.Replace('?', ' ');
        }

        private static string StripHtml(string docText)
        {
            if (!ContainsHtml(docText))
            {
                return docText;
            }
            return HtmlStripper.StripHtml(docText);
        }

        /// <summary>
        /// Looks for a few bare lowercase tags whose name is followed directly by '&gt;':
        /// &lt;a&gt;, &lt;b&gt;, &lt;body&gt;, &lt;br&gt;, &lt;font&gt;, &lt;html&gt;,
        /// &lt;head&gt;, &lt;h1&gt; to &lt;h9&gt;, &lt;i&gt; and &lt;img&gt;. So "&lt;br&gt;"
        /// counts, while "&lt;br/&gt;" or "&lt;a href=...&gt;" do not.
        /// </summary>
        private static bool ContainsHtml(string docText)
        {
            // tagIndex is the index just after a '<'. The loop ends when IndexOf returns -1, which
            // makes tagIndex 0, or when '<' is the last character, which makes tagIndex equal the
            // length.
            for (int tagIndex = docText.IndexOf('<') + 1; tagIndex > 0 && tagIndex < docText.Length; tagIndex = docText.IndexOf('<', tagIndex) + 1)
            {
                int nextIndex = tagIndex + 1;
                switch (docText[tagIndex])
                {
                    case 'a':
                        if (MatchTagEnd(docText, nextIndex))
                        {
                            return true;
                        }
                        break;
                    case 'b':
                        if (MatchTagEnd(docText, nextIndex) || MatchTag(docText, nextIndex, "ody") || MatchTag(docText, nextIndex, "r"))
                        {
                            return true;
                        }
                        break;
                    case 'f':
                        if (MatchTag(docText, nextIndex, "ont"))
                        {
                            return true;
                        }
                        break;
                    case 'h':
                        if (MatchTag(docText, nextIndex, "tml") || MatchTag(docText, nextIndex, "ead") || MatchtagNum(docText, nextIndex))
                        {
                            return true;
                        }
                        break;
                    case 'i':
                        if (MatchTagEnd(docText, nextIndex) || MatchTag(docText, nextIndex, "mg"))
                        {
                            return true;
                        }
                        break;
                }
            }
            return false;
        }

        private static bool MatchTagEnd(string docText, int nextIndex)
        {
            if (nextIndex >= docText.Length)
            {
                return false;
            }
            return docText[nextIndex] == '>';
        }

        /// <summary>
        /// Requires matchText to follow exactly, then a '&gt;', with every index checked against
        /// the end of the text.
        /// </summary>
        private static bool MatchTag(string docText, int nextIndex, string matchText)
        {
            string remainderOfTag = matchText;
            for (int i = 0; i < remainderOfTag.Length; i++)
            {
                char c = remainderOfTag[i];
                if (nextIndex >= docText.Length || docText[nextIndex] != c)
                {
                    return false;
                }
                nextIndex++;
            }
            return MatchTagEnd(docText, nextIndex);
        }

        /// <summary>
        /// Matches a single digit and then '&gt;', as in "&lt;h2&gt;".
        /// </summary>
        private static bool MatchtagNum(string docText, int nextIndex)
        {
            if (nextIndex >= docText.Length || !char.IsNumber(docText[nextIndex]))
            {
                return false;
            }
            return MatchTagEnd(docText, nextIndex + 1);
        }

        /// <summary>
        /// Everything from the first "MIME-Version: 1.0", case-insensitive, to the end of the text
        /// is dropped.
        /// </summary>
        private static string StripMime(string docText)
        {
            int mimeIndex = docText.IndexOf("MIME-Version: 1.0", StringComparison.OrdinalIgnoreCase);
            if (mimeIndex < 0)
            {
                return docText;
            }
            return docText.Substring(0, mimeIndex);
        }

        /// <summary>
        /// Alternates between header detection and body accumulation. At each line it first tries a
        /// quotation header and a full header; if either is found, the current message is closed
        /// and a new one is started, otherwise the line is added to the current body.
        /// </summary>
        private static Message Parse(string docid, StringScanner text, Header quoteHeader = null, int nonHeaderAllowance = 0)
        {
            StringScanner scanner = text;
            var foundMessages = new Stack<Message>();
            Header header;
            List<string> lines = new List<string>();

            //Read header
            header = FindHeader(quoteHeader, nonHeaderAllowance, ref scanner);

            if (header == null)
            {
                return null;
            }

            do
            {
                scanner = BurnIgnoreHeader(scanner);

                StringScanner headerStart = scanner;
                Header nextHeader = ParseQuotationHeader(headerStart, out headerStart);

                headerStart = headerStart.ConsumeWhitespace();

                // An allowance of 0 means the header must start right here. A quotation header
                // alone is enough to return non-null, because FindHeader falls back to it when no
                // full header is found.
                Header nextMessageHeader = FindHeader(nextHeader, 0, ref headerStart);

                if (nextMessageHeader != null)
                {
                    //Next message found.
                    foundMessages.Push(new Message(docid, header, CreateBody(lines)));
                    scanner = headerStart;
                    // quoteHeader is the argument of this call, null when called from the public
                    // Parse, so normally the new message's header is used as it stands.
                    header = MergeHeaders(quoteHeader, nextMessageHeader);
                    lines = new List<string>();
                }
                else
                {
                    lines.Add(ReadLine(scanner, out scanner).ToString());
                }
            } while (!scanner.AtEnd);

            foundMessages.Push(new Message(docid, header, CreateBody(lines)));

            return UnpackMessageStack(foundMessages);
        }

        /// <summary>
        /// The stack's top is the last message in the text. Each pop wraps the message built so
        /// far, so the returned message is the first one found, holding the second, which holds the
        /// third.
        /// </summary>
        private static Message UnpackMessageStack(Stack<Message> foundMessages)
        {
            Message lastMessage = null;
            while (foundMessages.Any())
            {
                Message orig = foundMessages.Pop();
                // The first argument is passed as null and the message built in the previous pop
                // goes in the slot after Attachments; every other value is copied from the popped
                // message.
                lastMessage = new Message(null,
                    orig.GroupID,
                    orig.DocID,
                    orig.Sent,
                    orig.Subject,
                    orig.From,
                    orig.To,
                    orig.Cc,
                    orig.Bcc,
                    orig.Body,
                    orig.AttachParentId,
                    orig.Attachments,
                    lastMessage,
                    orig.ConversationIndex,
                    orig.LoadId,
                    orig.AttachmentHashes);
            }
            return lastMessage;
        }

        /// <summary>
        /// Makes nonHeaderAllowance + 1 attempts, skipping one line between attempts but not after
        /// the last. With an allowance of 0, only the current position is tried.
        /// </summary>
        private static Header FindHeader(Header quoteHeader, int nonHeaderAllowance, ref StringScanner scanner)
        {
            Header header = null;
            for (; nonHeaderAllowance >= 0; nonHeaderAllowance--)
            {
                header = ParseHeader(scanner, out scanner);
                if (header != null)
                {
                    break;
                }
                if (nonHeaderAllowance > 0)
                {
                    scanner = scanner.ReadToEndOfLine();
                }
            }
            // When no header is found but quoteHeader is set, the quotation header alone is
            // returned.
            header = MergeHeaders(quoteHeader, header);
            return header;
        }

        /// <summary>
        /// Fields of header take precedence over quoteHeader. From is filled field by field, the
        /// address lists are concatenated with duplicates dropped by NameSet's equality, and
        /// subject and date fall back to the quotation values.
        /// </summary>
        private static Header MergeHeaders(Header quoteHeader, Header header)
        {
            if (quoteHeader == null)
            {
                return header;
            }
            if (header == null)
            {
                return quoteHeader;
            }

            Header mergedHeader = new Header();

            NameSet from = MergeHeaders(header.From, quoteHeader.From);
            if (from != null)
            {
                mergedHeader.Add(new FromField(from, null));
            }
            NameSet[] tos = MergeHeaders(header.To, quoteHeader.To).ToArray();
            if (tos.Any())
            {
                mergedHeader.Add(new ToField(tos));
            }
            NameSet[] ccs = MergeHeaders(header.Cc, quoteHeader.Cc).ToArray();
            if (ccs.Any())
            {
                mergedHeader.Add(new CcField(ccs));
            }
            NameSet[] bcs = MergeHeaders(header.Bcc, quoteHeader.Bcc).ToArray();
            if (bcs.Any())
            {
                mergedHeader.Add(new BccField(bcs));
            }

            // A DateField is always added, even when both dates are DateTime.MinValue.
            mergedHeader.Add(new DateField(MergeHeaders(header.Sent, quoteHeader.Sent)));

            string subject = header.Subject ?? quoteHeader.Subject;
            if (subject != null)
            {
                mergedHeader.Add(new SubjectField(subject));
            }

            // Arguments are passed quotation first, but the helper concatenates its second
            // argument first, so the header's own attachments come before the quoted ones.
            string[] attachments = MergeHeaders(quoteHeader.Attachments, header.Attachments).ToArray();
            if (attachments.Any())
            {
                mergedHeader.Add(new AttachmentsField(attachments));
            }

            return mergedHeader;
        }

        private static IEnumerable<string> MergeHeaders(IEnumerable<string> quoteHeader, IEnumerable<string> attachments)
        {
            // When either list is missing, the other one is returned unchanged, which may itself
            // be null.
            if (attachments == null || quoteHeader == null)
            {
                return attachments ?? quoteHeader;
            }
            return attachments.Concat(quoteHeader).Distinct();
        }

        private static DateTime MergeHeaders(DateTime primary, DateTime secondary)
        {
            return primary == default(DateTime) ? secondary : primary;
        }

        private static NameSet MergeHeaders(NameSet primary, NameSet secondary)
        {
            if (primary == null || secondary == null)
            {
                return primary ?? secondary;
            }
            return new NameSet(primary.Name ?? secondary.Name, primary.Address ?? secondary.Address);
        }

        private static IEnumerable<NameSet> MergeHeaders(IEnumerable<NameSet> primary, IEnumerable<NameSet> secondary)
        {
            if (primary == null || secondary == null)
            {
                return primary ?? secondary;
            }
            return primary.Concat(secondary).Distinct();
        }

        /// <summary>
        /// Returns the text from the current position up to the point ReadToEndOfLine reaches, and
        /// hands that point back as newPosition.
        /// </summary>
        private static StringScanner ReadLine(StringScanner scanner, out StringScanner newPosition)
        {
            newPosition = scanner.ReadToEndOfLine();
            return scanner.ScannerTo(newPosition);
        }

        private static StringScanner ReadToEndOfField(StringScanner scanner, out StringScanner newPosition, int maxLines = -1)
        {
            StringScanner current = scanner;
            newPosition = scanner;
            StringScanner p;
            FieldType fieldType;
            while (!current.AtEnd && !TryGetHeaderType(current, out p, out fieldType) && maxLines != 0)
            {
                var line = ReadLine(current, out current);
                if (line.Trim().AtEnd)
                {
                    break;
                }
                // newPosition only advances past non-blank lines, so a terminating blank line is
                // left for the caller.
                newPosition = current;
                --maxLines;
            }
            return scanner.ScannerTo(newPosition);
        }

        /// <summary>
        /// Reads consecutive fields until a line is not a field or a field type repeats; a second
        /// "From:" therefore starts a new header block. Empty fields are consumed but not stored.
        /// If too few field types were found, null is returned and the position is reset to the
        /// start.
        /// </summary>
        private static Header ParseHeader(StringScanner scanner, out StringScanner newPosition)
        {
            Header header = new Header();
            newPosition = scanner;
            StringScanner current = scanner;
            while (!newPosition.AtEnd)
            {
                HeaderField field = ReadHeaderField(newPosition, out current);
                if (field == null || header.IncludedFields.HasFlag(field.Type))
                {
                    break;
                }

                if (!field.IsEmpty)
                {
                    header.Add(field);
                }

                newPosition = current;
            }

            if (!HeaderIsValid(header))
            {
                header = null;
                newPosition = scanner;
            }

            return header;
        }

        /// <summary>
        /// Leading whitespace is skipped before the keyword test. If no keyword matches or the
        /// field parser returns null, the position is put back where it started.
        /// </summary>
        private static HeaderField ReadHeaderField(StringScanner scanner, out StringScanner newPosition)
        {
            FieldType type;
            HeaderField field = null;
            newPosition = scanner.ConsumeWhitespace();
            if (TryGetHeaderType(newPosition, out newPosition, out type))
            {
                field = ReadHeaderField(newPosition, out newPosition, type);
            }
            if (field == null)
            {
                newPosition = scanner;
            }
            return field;
        }

        /// <summary>
        /// Narrows the keywords that share the first character, one character at a time, dropping
        /// any that disagree with the lowercased input. It succeeds when exactly one keyword is
        /// left and returns the position just past the characters it compared. "attachment:"
        /// survives against "attachments:" and "attachment(s):" only at its ':'.
        /// </summary>
        private static bool TryGetHeaderType(StringScanner scanner, out StringScanner newPosition, out FieldType type)
        {
            StringScanner current = ConsumeSpaces(scanner);
            if (!current.AtEnd)
            {
                char x = char.ToLowerInvariant(current.Current);
                KeyValuePair<string, FieldType>[] possibleHeaders;
                if (FieldHeaderLookup.TryGetValue(x, out possibleHeaders))
                {
                    List<KeyValuePair<string, FieldType>> headers = possibleHeaders.ToList();
                    current = current.Next();
                    int i = 1;
                    // Because no key is a prefix of another, every surviving key still has a
                    // character at index i, so Key[i] stays in range.
                    while (headers.Count > 0 && !current.AtEnd && i < headers.Max(h => h.Key.Length))
                    {
                        x = char.ToLowerInvariant(current.Current);

                        int j = 0;
                        while (j < headers.Count)
                        {
                            if (headers[j].Key[i] != x)
                            {
                                headers.RemoveAt(j);
                            }
                            else
                            {
                                ++j;
                            }
                        }
                        current = current.Next();
                        ++i;
                    }

                    if (headers.Count == 1)
                    {
                        newPosition = current;
                        type = headers[0].Value;
                        return true;
                    }
                }
            }
            newPosition = scanner;
            type = FieldType.Unknown;
            return false;
        }

        /// <summary>
        /// Only spaces and tabs are skipped, not line breaks, so a keyword must start on the
        /// current line.
        /// </summary>
        private static StringScanner ConsumeSpaces(StringScanner scanner)
        {
            while (!scanner.AtEnd && (scanner.Current == '\t' || scanner.Current == ' '))
            {
                scanner = scanner.Next();
            }

            return scanner;
        }

        /// <summary>
        /// To, Cc and Bcc may continue over several lines through ReadToEndOfField; every other
        /// field is limited to one line.
        /// </summary>
        private static HeaderField ReadHeaderField(StringScanner scanner, out StringScanner newPosition, FieldType type)
        {
            switch (type)
            {
                case FieldType.Copyee:
                    return ParseCcField(scanner, out newPosition);
                case FieldType.BlindCopyee:
                    return ParseBccField(scanner, out newPosition);
                case FieldType.Recipient:
                    return ParseRecipientField(scanner, out newPosition);
                case FieldType.Sender:
                    return ParseSenderField(scanner, out newPosition);
                case FieldType.Attachment:
                    return ParseAttachmentField(scanner, out newPosition);
                case FieldType.Date:
                    return ParseDateField(scanner, out newPosition);
                case FieldType.Subject:
                    return ParseSubjectField(scanner, out newPosition);
                case FieldType.ReplyTo:
                    ReadLine(scanner, out newPosition);
                    return ParseReplyToField(scanner, out newPosition);
                default:
                    // Keywords of type None consume their line, but the null result makes
                    // ReadHeaderField restore the position and ends the header block.
                    ReadLine(scanner, out newPosition);
                    return null;
            }
        }

        private static HeaderField ParseCcField(StringScanner scanner, out StringScanner newPosition)
        {
            return ParseCc(ReadToEndOfField(scanner, out newPosition));
        }

        private static HeaderField ParseBccField(StringScanner scanner, out StringScanner newPosition)
        {
            return ParseBcc(ReadToEndOfField(scanner, out newPosition));
        }

        private static HeaderField ParseRecipientField(StringScanner scanner, out StringScanner newPosition)
        {
            return ParseRecipients(ReadToEndOfField(scanner, out newPosition));
        }

        private static HeaderField ParseSenderField(StringScanner scanner, out StringScanner newPosition)
        {
            return ParseSender(ReadLine(scanner, out newPosition));
        }

        private static HeaderField ParseReplyToField(StringScanner scanner, out StringScanner newPosition)
        {
            return ParseReplyTo(ReadLine(scanner, out newPosition));
        }

        private static HeaderField ParseAttachmentField(StringScanner scanner, out StringScanner newPosition)
        {
            return ParseAttachments(ReadLine(scanner, out newPosition));
        }

        private static HeaderField ParseDateField(StringScanner scanner, out StringScanner newPosition)
        {
            return ParseDate(ReadLine(scanner, out newPosition));
        }

        private static HeaderField ParseSubjectField(StringScanner scanner, out StringScanner newPosition)
        {
            return ParseSubject(ReadLine(scanner, out newPosition));
        }

        /// <summary>
        /// Counts the set bits of the FieldType flags, so the header must hold three distinct field
        /// types: From, To and Subject pass, while From and Date alone fail.
        /// </summary>
        private static bool HeaderIsValid(Header header)
        {
            return ((uint)header.IncludedFields).HammingWeight() >= 3;
        }

        /// <summary>
        /// Each line is trimmed and blank lines are dropped. The rest are joined with
        /// Environment.NewLine, leaving a trailing newline when there is any text, and an empty
        /// string when there is none.
        /// </summary>
        private static Paragraph CreateBody(IEnumerable<string> input)
        {
            StringBuilder text = new StringBuilder();
            foreach (var line in input.Select(x => x.Trim()).Where(x => !string.IsNullOrEmpty(x)))
            {
                text.AppendLine(line);
            }
            return new Paragraph(text.ToString());
        }

        private static string ConsolidateWhitespace(string text)
        {
            return Cleaner.Replace(text, " ");
        }
    }
}
