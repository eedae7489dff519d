/*
 * Reads PDF document information through PdfFileInfo into a DocumentProperties collection:
 * standard fields, header entries as custom properties, and Yes/No values for encryption,
 * portfolio, embedded files and comments. Date strings in PDF form are normalised by
 * CoerceAcrobatTimestamp and its helpers into forms that DateTime.TryParse accepts, with a
 * fixed-format parse as a fallback, and are then printed in local time. Helpers that probe the
 * underlying Document catch their own errors and report "No", 0 or an empty string. An open
 * failure, an encrypted file without a readable Document, or non-PDF input stops extraction with
 * an exception. The collection is the reader's field, cleared at the start of each successful run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Pdf;
using Aspose.Pdf.Annotations;
using Aspose.Pdf.Facades;

namespace IxvaroMetadataLib.Pdf
{
    /// <summary>
    /// PDF Metadata extraction class
    /// </summary>
    public class PdfMetadataReader : IMetadataReader
    {
        /// <summary>
        /// Created on first use and cleared at the start of each extraction, so a reference
        /// returned earlier changes when the reader is used again.
        /// </summary>
        private DocumentProperties _items;
        private const string AUTHOR = "Author";
        private const string CREATEDTIME = "CreationDate";
        private const string CREATOR = "Creator";
        private const string MODIFIEDDATE = "ModifiedDate";
        private const string NUMBEROFPAGES = "NumberofPages";
        private const string SUBJECT = "Subject";
        private const string TITLE = "Title";
        private const string PRODUCER = "Producer";
        private const string KEYWORDS = "Keywords";
        private const string ENCRYPTED = "Encrypted";
        private const string PDFFILE = "PdfFile";
        private const string ISPDFPORTFOLIO = "IsPdfPortfolio";
        private const string HASEMBEDDEDFILES = "HasEmbeddedFiles";
        private const string COMPANY = "Company";

        /// <summary>
        /// Matches 14 digits anywhere in the string, optionally preceded by "D", "d" and a colon,
        /// which marks a full year-to-second timestamp.
        /// </summary>
        static Regex ToRoundTripRex = new Regex(@"(D)?(d)?:?\d{14}", RegexOptions.Compiled);
        /// <summary>
        /// Matches a text shaped like "Www Mmm dd hh:mm:ss yyyy": two three-character groups, a
        /// two-digit day, a time and a four-digit year.
        /// </summary>
        static Regex ToUniversalLongRex = new Regex(@".{3}\s.{3}\s\d{2}\b\s\d{2}:\d{2}:\d{2}\s\d{4}", RegexOptions.Compiled);
        /// <summary>
        /// The three anchored patterns match a bare year, a year and month, or a full date, with
        /// years 1900 to 2999 and valid month and day ranges; they decide how much padding a short
        /// timestamp needs.
        /// </summary>
        static Regex OnlyYearRex = new Regex(@"^(D)?(d)?:?(19|2\d)\d{2}$", RegexOptions.Compiled);
        static Regex OnlyYearAndMonthRex = new Regex(@"^(D)?(d)?:?(19|2\d)\d{2}(0[1-9]|1[012])$", RegexOptions.Compiled);
        static Regex OnlyDateWithoutTimeRex = new Regex(@"^(D)?(d)?:?(19|2\d)\d{2}(0[1-9]|1[012])(0[1-9]|[12]\d|3[01])$", RegexOptions.Compiled);

        static PdfMetadataReader()
        {
            // Applies the license once, before the first instance of this type is used.
            License asposeLic = new License();
            asposeLic.SetLicense("Aspose.Total.NET.lic");
        }

        internal PdfMetadataReader()
        {

        }

        private void ExtractMetadata(Stream stream, PropertyFlags flags)
        {
            PdfFileInfo pdfFileinfo = null;

            try
            {
                // Open failures are rethrown with only the original message after the "Unable to
                // open" prefix.
                pdfFileinfo = new PdfFileInfo(stream);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Unable to open the PDF file.\n<Error>: {0}", e.Message));
            }

            // An encrypted file is rejected only when no Document could be obtained; an encrypted
            // file that opens is read and reported with Encrypted set to "Yes".
            if (pdfFileinfo.IsEncrypted && pdfFileinfo.Document == null)
            {
                throw new Exception("The file is encrypted.");
            }

            if (!pdfFileinfo.IsPdfFile)
            {
                throw new Exception("Invalid PDF file format detected.");
            }

            if (_items == null)
            {
                _items = new DocumentProperties();
            }

            // Cleared only after the checks above pass, so a rejected file leaves the previous
            // results in the collection.
            _items.Clear();

            if ((flags & PropertyFlags.STANDARD_PROPERTIES) > 0)
            {
                _items.Add(new DocumentProperty(AUTHOR, pdfFileinfo.Author, PropertyType.String, "", false));
                // Missing dates become empty strings; present ones go through ToLocalTime with the
                // caller's flags, which include the standard bit inside this branch, so the time
                // part is kept.
                _items.Add(new DocumentProperty(CREATEDTIME, pdfFileinfo.CreationDate != null ? ToLocalTime(pdfFileinfo.CreationDate, flags) : string.Empty, PropertyType.DateTime, "", false));
                _items.Add(new DocumentProperty(CREATOR, pdfFileinfo.Creator, PropertyType.String, "", false));
                _items.Add(new DocumentProperty(MODIFIEDDATE, pdfFileinfo.ModDate != null ? ToLocalTime(pdfFileinfo.ModDate, flags) : string.Empty, PropertyType.DateTime, "", false));
                _items.Add(new DocumentProperty(NUMBEROFPAGES, pdfFileinfo.NumberOfPages.ToString(), PropertyType.Number, "", false));
                _items.Add(new DocumentProperty(SUBJECT, pdfFileinfo.Subject, PropertyType.String, "", false));
                _items.Add(new DocumentProperty(TITLE, pdfFileinfo.Title, PropertyType.String, "", false));
                _items.Add(new DocumentProperty(PRODUCER, pdfFileinfo.Producer, PropertyType.String, "", false));
                _items.Add(new DocumentProperty(KEYWORDS, pdfFileinfo.Keywords, PropertyType.String, "", false));
                _items.Add(new DocumentProperty(ENCRYPTED, pdfFileinfo.IsEncrypted ? "Yes" : "No", PropertyType.Boolean, "", false));
                _items.Add(new DocumentProperty(PDFFILE, pdfFileinfo.IsPdfFile ? "Yes" : "No", PropertyType.Boolean, "", false));
                // Both helpers return "Yes"/"No" strings directly, and a portfolio always reports
                // "No" for embedded files.
                _items.Add(new DocumentProperty(ISPDFPORTFOLIO, IsPdfPortfolio(pdfFileinfo), PropertyType.Boolean, "", false));
                _items.Add(new DocumentProperty(HASEMBEDDEDFILES, HasEmbeddedFiles(pdfFileinfo), PropertyType.Boolean, "", false));
                _items.Add(new DocumentProperty(COMPANY, GetCompanyDetails(pdfFileinfo), PropertyType.String, "", false));
            }

            if ((flags & PropertyFlags.CUSTOM_PDF_PROPERTIES) > 0)
            {
                // Each header entry becomes a custom property of type Object; a value that parses
                // as a date is rewritten as a local date only.
                foreach (KeyValuePair<string, string> entry in pdfFileinfo.Header)
                {
                    DateTime date = DateTime.MinValue;
                    string data = entry.Value.ToString();
                    if (DateTime.TryParse(data, out date))
                    {
                        ToLocalTime(data, PropertyFlags.STANDARD_PROPERTIES);
                        date = date.ToLocalTime();
                        data = date.ToString("yyyy-MM-dd");
                    }

                    _items.Add(new DocumentProperty(entry.Key.ToString(), data, PropertyType.Object, "Custom Metadata", true));
                }
            }

            if ((flags & PropertyFlags.DETECT_COMMENTS) == PropertyFlags.DETECT_COMMENTS)
            {
                // HasStickyNotes builds a second Document from the same stream that PdfFileInfo
                // has already read.
                string data = HasStickyNotes(stream) ? "Yes" : "No";
                _items.Add(new DocumentProperty("HasComments", data, PropertyType.String, "PDF Properties", false));
            }
        }

        /// <summary>
        /// Finds out if the PDF document is actually the PDF portfolio document.
        /// </summary>
        /// <param name="pdfFileinfo"></param>
        /// <returns>"Yes" or "No"</returns>
        private string IsPdfPortfolio(PdfFileInfo pdfFileinfo)
        {
            // HasCollection is what marks the file as a portfolio.
            if (!pdfFileinfo.HasCollection)
            {
                return "No";
            }

            return "Yes";
        }

        /// <summary>
        /// Checks weather the file has an embedded file in it or not.
        /// </summary>
        /// <param name="pdfFileinfo"></param>
        /// <returns>"Yes" or "No"</returns>
        private string HasEmbeddedFiles(PdfFileInfo pdfFileinfo)
        {
            // Document-level embedded files are counted first, and page file-attachment
            // annotations are counted only when there are none; an error in either step gives 0,
            // which reads as "No".
            int embeddedFiles = 0;
            try
            {
                embeddedFiles = pdfFileinfo.Document.EmbeddedFiles.Count;
                if (embeddedFiles == 0)
                    embeddedFiles = HasEmbeddedFilesInPages(pdfFileinfo);
            }
            catch (Exception)
            {
                embeddedFiles = 0;
            }

            // A portfolio reports "No" even when files were found.
            if (pdfFileinfo.HasCollection || embeddedFiles <= 0)
            {
                return "No";
            }
            return "Yes";
        }

        /// <summary>
        /// Finds out if the file has embedded file content inside it.
        /// </summary>
        /// <param name="pdfFileinfo"></param>
        /// <returns>0 - if no embedded file; any integer value if file has embedded files</returns>
        private int HasEmbeddedFilesInPages(PdfFileInfo pdfFileinfo)
        {
            int fileAnnotationCount = 0;

            try
            {
                // The loop stops at the first page that has a file-attachment annotation and
                // returns that page's count; if no page has one, 0 is returned. An error also
                // yields 0, because any non-zero count would already have ended the loop.
                foreach (Page page in pdfFileinfo.Document.Pages)
                {
                    fileAnnotationCount = page.Annotations.
                        Where(x => x.AnnotationType == AnnotationType.FileAttachment).
                            Count();

                    if (fileAnnotationCount > 0)
                        break;
                }
            }
            catch (Exception)
            {
            }

            return fileAnnotationCount;
        }

        /// <summary>
        /// This will try and extract company information from pdf.
        /// If couldn't extract, it will return empty string.
        /// </summary>
        /// <param name="pdfFileinfo"></param>
        /// <returns>Company name if exist</returns>
        private string GetCompanyDetails(PdfFileInfo pdfFileinfo)
        {
            string company = string.Empty;

            try
            {
                // A missing Info dictionary, a missing entry or any error all give an empty
                // string.
                DocumentInfo info = pdfFileinfo.Document.Info;
                if (info != null)
                    company = string.IsNullOrEmpty(info[COMPANY]) ? string.Empty : info[COMPANY].ToString();
            }
            catch (Exception) { }

            return company;
        }

        /// <summary>
        /// Turns a PDF date string into a local-time string: "yyyy-MM-dd HH:mm:ss" on a 24-hour
        /// clock when the standard-properties bit is set in flags, and "yyyy-MM-dd" otherwise.
        /// </summary>
        private string ToLocalTime(string date, PropertyFlags flags)
        {
            DateTime dt = new DateTime();

            string sDateTimeFormat = @"D:yyyyMMddHHmmsszz";
            CultureInfo ci = new CultureInfo("en-US");

            // ParseAdobeDate returns DateTime.MinValue when every attempt fails.
            dt = ParseAdobeDate(date, sDateTimeFormat, ci);

            // This part has been added to ensure that we do handled timezone 
            // which has 'Z' value instead.
            if ((date.Contains("Z")) && (dt == DateTime.MinValue))
            {
                // A second attempt for strings containing a literal Z that the first parse could
                // not read; if this one also fails, dt is left at its default value.
                DateTime.TryParseExact(date, @"D:yyyyMMddHHmmssZ", ci, DateTimeStyles.None, out dt);
            }

            // ToLocalTime treats a parsed value of unspecified kind as UTC.
            dt = dt.ToLocalTime();

            if (((flags & PropertyFlags.STANDARD_PROPERTIES) > 0))
            {
                return dt.ToString("yyyy-MM-dd HH:mm:ss");
            }

            return dt.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// First coerces the string and tries DateTime.TryParse; if that fails, it drops the last
        /// four characters and parses with the given exact format. For "D:YYYYMMDDHHmmSS+HH'mm'"
        /// this leaves "D:YYYYMMDDHHmmSS+HH", which fits "D:yyyyMMddHHmmsszz". Any exception leaves
        /// the result at MinValue.
        /// </summary>
        private DateTime ParseAdobeDate(string date, string timeFormat, CultureInfo culture)
        {
            DateTime dt = DateTime.MinValue;
            try
            {
                if (!DateTime.TryParse(CoerceAcrobatTimestamp(date), out dt))
                {
                    date = date.Substring(0, date.Length - 4);
                    dt = DateTime.ParseExact(date, timeFormat, culture);
                }
            }
            catch (Exception)
            {

            }

            return dt;
        }

        /// <summary>
        /// Applies rewrites in order: trailing newlines are removed, strings under 14 characters
        /// are padded by AddMissingDateTimeParts, and then the first matching pattern picks a
        /// rewrite; a string that matches neither is returned as it stands.
        /// </summary>
        static string CoerceAcrobatTimestamp(string value)
        {
            if (value.EndsWith("\n"))
            {
                value = value.TrimEnd('\n');
            }
            if (value.Length < 14)
            {
                value = AddMissingDateTimeParts(value);
            }
            if (ToRoundTripRex.Match(value).Success)
            {
                return ToRoundtripLikeFormat(value);
            }
            if (ToUniversalLongRex.Match(value).Success)
            {
                return ToUniversalLongLikeFormat(value);
            }
            return value;
        }

        /// <summary>
        /// Moves the year before the time, so "Www Mmm dd hh:mm:ss yyyy" becomes "Www Mmm dd yyyy
        /// hh:mm:ss"; parts after the fifth are dropped, and input with fewer than five parts is
        /// returned unchanged.
        /// </summary>
        static string ToUniversalLongLikeFormat(string value)
        {
            string[] parts = value.Split(' ');
            if (parts.Length < 5)
            {
                return value;
            }
            StringBuilder roundtrip = new StringBuilder();
            roundtrip.Append(string.Join(" ", parts, 0, 3));
            roundtrip.Append(" ");
            roundtrip.Append(parts[4]);
            roundtrip.Append(" ");
            roundtrip.Append(parts[3]);
            return roundtrip.ToString();
        }

        /// <summary>
        /// Pads a short timestamp to full length: "D:YYYY" gains "0101000000", "D:YYYYMM" gains
        /// "01000000", and "D:YYYYMMDD" gains "000000"; other strings are returned unchanged.
        /// </summary>
        public static string AddMissingDateTimeParts(string value)
        {
            const string MISSING_DAY_MISSING_MONTH = "01";
            const string MISSING_DAY = "01";
            const string MISSING_TIME = "000000";

            if (OnlyYearRex.Match(value).Success)
            {
                return value + MISSING_DAY_MISSING_MONTH + MISSING_DAY + MISSING_TIME;
            }
            if (OnlyYearAndMonthRex.Match(value).Success)
            {
                return value + MISSING_DAY + MISSING_TIME;
            }
            if (OnlyDateWithoutTimeRex.Match(value).Success)
            {
                return value + MISSING_TIME;
            }

            return value;
        }

        /// <summary>
        /// Rewrites a compact timestamp into ISO-like form. For "D:YYYYMMDDHHmmSS+HH'mm'" the
        /// prefix is dropped and separators are inserted, giving "YYYY-MM-DDTHH:mm:SS+HH'mm'".
        /// Apostrophes then become colons and the trailing colon is trimmed, giving
        /// "YYYY-MM-DDTHH:mm:SS+HH:mm".
        /// </summary>
        static string ToRoundtripLikeFormat(string value)
        {
            if (value.Length < 14)
            {
                return value;
            }

            StringBuilder roundtrip = new StringBuilder();

            // The prefix check ignores case, so "d:" is stripped as well as "D:".
            if (value.StartsWith("D:", StringComparison.CurrentCultureIgnoreCase))
            {
                value = value.Substring(2);
            }
            roundtrip.Append(value.Substring(0, 4));
            roundtrip.Append("-");
            roundtrip.Append(value.Substring(4, 2));
            roundtrip.Append("-");
            roundtrip.Append(value.Substring(6, 2));
            roundtrip.Append("T");
            roundtrip.Append(value.Substring(8, 2));
            roundtrip.Append(":");
            roundtrip.Append(value.Substring(10, 2));
            roundtrip.Append(":");
            roundtrip.Append(value.Substring(12, 2));
            if (value.Length > 14)
            {
                roundtrip.Append(value.Substring(14));
            }
            string str = roundtrip.ToString();

            if (str.Contains("'"))
            {
                str = str.Replace("'", ":");
                if (str.EndsWith(":"))
                {
                    str = str.TrimEnd(':');
                }
            }
            // A zone written as "Z00'00'" becomes "Z00:00" after the apostrophe step and is
            // shortened here to "Z".
            if (str.EndsWith("Z00:00"))
            {
                str = str.Replace("Z00:00", "Z");
            }
            return str;
        }

        /// <summary>
        /// Reads from a read-only file stream that is disposed once extraction ends; the returned
        /// collection is the reader's own field.
        /// </summary>
        public DocumentProperties GetDocumentPropertiesFromFile(string filename, PropertyFlags flag)
        {
            using (FileStream fs = File.OpenRead(filename))
            {
                this.ExtractMetadata(fs, flag);
            }

            return _items;
        }

        public DocumentProperties GetDocumentPropertiesFromStream(byte[] buffer, PropertyFlags flag)
        {
            using (MemoryStream ms = new MemoryStream(buffer))
            {
                this.ExtractMetadata(ms, flag);
            }

            return _items;
        }

        /// <summary>
        /// Opens the stream again as a Document and returns true at the first TextAnnotation, or
        /// the first FreeTextAnnotation whose Contents is not null; the type checks are exact, so
        /// subclasses do not count.
        /// </summary>
        private bool HasStickyNotes(Stream stream)
        {
            Document pdfDoc = new Document(stream);
            int annotations_count = 0;
            foreach (Page page in pdfDoc.Pages)
            {
                annotations_count = page.Annotations.Count;
                if (annotations_count > 0)
                {
                    // The annotation collection is indexed from 1 up to its count here.
                    for (int index = 1; index <= annotations_count; index++)
                    {
                        if (page.Annotations[index].GetType() == typeof(TextAnnotation))
                        {
                            return true;
                        }

                        if (page.Annotations[index].GetType() == typeof(FreeTextAnnotation))
                        {
                            if (page.Annotations[index].Contents != null)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
