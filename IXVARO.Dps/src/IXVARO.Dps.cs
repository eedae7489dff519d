namespace IXVARO.Dps
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using IXVARO.FileIdentification;
    using IXVARO.Dps.Mail;
    using IXVARO.Dps.Mail.Mime;
    using IXVARO.Dps.Mail.Notes;
    using IXVARO.Dps.Mail.Outlook;
    using IXVARO.Dps.Archive;
    using IXVARO.Dps.ForensicImage;
    using Compound;
    using AutoMapper;
    using IXVARO.Dps.Communication;
    using System.Linq;
    using VELMELIA.Logging;

    /// <summary>
    /// The settings for the extraction process that takes place during analysis (using dtSearch Engine on some file formats)
    /// </summary>
    public class ExtractDuringAnalysisOptions
    {
        /// <summary>
        /// Set this property to extract the the archives and compound files. 
        /// Extracted files will be saved into this directory
        /// </summary>
        public string ExtractedNativeTempDir { get; set; }

        /// <summary>
        /// Whether or not to extract the native files to disk or not
        /// </summary>
        public bool ExtractNativeFilesToDisk { get; set; } = false; 
    }

    /// <summary>
    /// Options for Outlook/PST Extraction
    /// </summary>
    public class PstExpanderOptions
    {
        /// <summary>
        /// Leave at false to favor the second opportunity to parse the message (another algorithm)
        /// Can be set to true to favor the first opportunity to parse the message with PstNet
        /// </summary>
        public bool PstFavorContentConversionForPst { get; set; } = false;
        public bool PstFavorContentConversionForMsg { get; set; } = false;
        /// <summary>
        /// We can sometimes get better content conversion when the ANSI parse attempt happens first.
        /// We want this to happen since it happens in memory.  This is true in cases where native PST extraction does not apply.
        /// </summary>   
        public bool PstFavorContentConversionForAnsi { get; set; } = true;
        /// <summary>
        /// Similar to ANSI formats, we can sometimes get better content conversion when the MIME parse attempt happens first.
        /// We want this to happen since it happens in memory.
        /// </summary>
        public bool PstFavorContentConversionForMime { get; set; } = true;
        public PstIngestionTools PstIngestionTool { get; set; }
        public int PstOpenTimeout { get; set; }
        public HashSet<string> PstMessageClassFilter { get; set; }

        public PstExpanderOptions()
        {
            // The value is in seconds: 20 * 60 = 1200, which is 20 minutes.
            PstOpenTimeout = 20 * 60; // 20 minutes.  We override calculated timeouts with app.config if specified
            // These repeat the property initializers. The constructor body runs after the
            // initializers, so these assignments are the values that take effect.
            PstFavorContentConversionForPst = false;
            PstFavorContentConversionForMsg = false;
            PstFavorContentConversionForAnsi = true;
            PstFavorContentConversionForMime = true;
            // The case-insensitive comparer makes "IPM.MessageManager" and "ipm.messagemanager"
            // count as the same entry.
            PstMessageClassFilter = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase)
            {
                "IPM.OLE.CLASS.{00061055-0000-0000-C000-000000000046}",
                "IPM.Configuration.HomeTimeZone",
                "IPM.Microsoft.ScheduleData.FreeBusy",
                "IPM.Microsoft.FolderDesign.NamedView",
                "IPM.Microsoft.WunderBar.SFInfo",
                "IPC.MS.Outlook.AgingProperties",
                "IPM.MessageManager",
                "IPM.MICROSOFT.MIGRATIONSTATUS",
                "IPM.MICROSOFT.PENDINGCHANGE.MIGRATELABELS",
            };
        }
    }

    /// <summary>
    /// Options for Notes/NSF Extraction
    /// </summary>
    public class NsfExpanderOptions
    {
        /// <summary>
        /// If set BCC will not be merged into parent doc and file hash for attachments will not be computed.
        /// </summary>
        public bool AlwaysUseApiAttachmentExtraction { get; set; }    
    }

    /// <summary>
    /// Settings relevant to the use of archive expanders
    /// </summary>
    public class ArchiveExpanderOptions
    {
        /// <summary>
        /// Use the last modified timestamp to fill in the last modified date stored in the database on extracted files.
        /// Default behavior is to only use the last modified date of the archive (true)
        /// </summary>
        public bool CaptureLastModFromArchive { get; set; }
        public ArchiveExpanderOptions()
        {
            // true by default, meaning extracted files take the archive's own last-modified date.
            CaptureLastModFromArchive = true;
        }
    }

    /// <summary>
    /// Options for UFDR Expansion
    /// </summary>
    public class UfdrExpanderOptions
    {
        /// <summary>
        /// The preprocessed UFDR files are stored in this directory. This has to be set before expanding the UFDR. This cannot be empty or null
        /// </summary>
        public string SourcesCaseDirectory { get; set; }
        /// <summary>
        /// All message dates will be converted to UTC based on this setting
        /// The importer will do an approximate conversion to UTC and then adjust dates throughout the UFDR by comparing
        /// specific messages to the UTC datetime present on any attached file in the message. This will adjust the timestamp on any
        /// of the attached files as well and use that as the adjusted UTC datetime for the message send date.
        /// </summary>
        public TimeZoneInfo TimeZone { get; set; }
        /// <summary>
        /// import conversations
        /// </summary>
        public bool ImportChats { get; set; }
        /// <summary>
        /// import calllog
        /// </summary>
        public bool ImportCallLogs { get; set; }
        /// <summary>
        /// import voicemail
        /// </summary>
        public bool ImportVoiceMails { get; set; }
        /// <summary>
        /// File attachments larger than this size will Not be extracted and a Warning will be logged for each of these files being skipped
        /// </summary>
        public int MaxAttachmentSizeMB { get; set; }
        /// <summary>
        /// The number of records processed per chunk.
        /// This options will balance the memory consumption vs time spent in IO ops
        /// </summary>
        public int UfdrRecordsPerChunk { get; set; }
    }

    /// <summary>
    /// A helpful object to enumerate the mapping between a given file category and the expander used to expand that kind of file.
    /// </summary>
    internal static class ExpanderMappings
    {
        /// <summary>
        /// Determines what expander is associated to a given file category
        /// </summary>
        /// <param name="fileCat">File category of the file header</param>
        /// <returns>Associated expander, Expanders.None if the file category does not have an associated expander</returns>
        internal static Expanders AssociatedExpander(FileCategory fileCat)
        {
            Expanders result;
            // Categories with no case here, including attachment categories, return
            // Expanders.None, which callers treat as "do not expand".
            switch (fileCat)
            {
                case FileCategory.OutlookStore:
                    result = Expanders.PstExpander;
                    break;
                case FileCategory.OutlookItem:
                    result = Expanders.PstItemExpander;
                    break;
                case FileCategory.MailFileMsg:
                    result = Expanders.MsgExpander;
                    break;
                case FileCategory.MailFileMime:
                    result = Expanders.MimeMessageExpander;
                    break;
                case FileCategory.LotusNotesStore:
                    result = Expanders.NsfExpander;
                    break;
                case FileCategory.Pk:
                    result = Expanders.PkExpander;
                    break;
                case FileCategory.Rar:
                    result = Expanders.RarExpander;
                    break;
                case FileCategory.Tar:
                    result = Expanders.TarExpander;
                    break;
                case FileCategory.TarBz2:
                    result = Expanders.TarBzExpander;
                    break;
                case FileCategory.TarGz:
                    result = Expanders.TarGzExpander;
                    break;
                case FileCategory.TarZ:
                    result = Expanders.TarZExpander;
                    break;
                case FileCategory.Z:
                    result = Expanders.ZExpander;
                    break;
                case FileCategory.Gz:
                    result = Expanders.GzExpander;
                    break;
                case FileCategory.Bz2:
                    result = Expanders.Bz2Expander;
                    break;
                case FileCategory.SevenZip:
                    result = Expanders.SevenZipExpander;
                    break;
                case FileCategory.Mbox:
                    result = Expanders.MboxExpander;
                    break;
                case FileCategory.Dbx:
                    result = Expanders.DbxExpander;
                    break;
                case FileCategory.EncaseImage:
                    result = Expanders.E01EncaseExpander;
                    break;
                case FileCategory.RawForensicImage:
                    result = Expanders.RawForensicImageExpander;
                    break;
                case FileCategory.PdfPortfolio:
                    result = Expanders.PdfPortfolioExpander;
                    break;
                case FileCategory.Pdf:
                    result = Expanders.PdfExpander;
                    break;
                case FileCategory.OfficeXml:
                    result = Expanders.OpenXmlExpander;
                    break;
                case FileCategory.OfficeBin:
                    result = Expanders.BiffExpander;
                    break;
                case FileCategory.Rtf:
                    result = Expanders.RtfExpander;
                    break;
                case FileCategory.Ics:
                    result = Expanders.IcsExpander;
                    break;
                case FileCategory.Ufdr:
                    result = Expanders.UfdrExpander;
                    break;
                default:
                    result = Expanders.None;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Creates an expander object appropriate for the specified expander enum
        /// </summary>
        /// <param name="expander">Expander enum</param>
        /// <param name="pstIngestionTool">Which PstIngestionTool to attempt first for PST/MSG</param>
        /// <returns>An expander object, null if the Expanders.None is specified</returns>
        internal static ExpanderBase CreateExpander(Expanders expander, PstIngestionTools pstIngestionTool, bool isOst2013 = false)
        {
            ExpanderBase instance;
            switch (expander)
            {
                // CustomEngine is checked first, so it wins even for an OST 2013 file. Otherwise
                // OST 2013 forces the Aspose expander whatever tool was requested.
                case Expanders.PstExpander:
                    if (pstIngestionTool == PstIngestionTools.CustomEngine)
                    {
                        instance = new CustomEnginePstExpander();
                    }
                    else if (pstIngestionTool == PstIngestionTools.Aspose || isOst2013)
                    {
                        instance = new AsposePstExpander();
                    }
                    else
                    {
                        instance = new PstNetPstExpander();
                    }
                    break;
                case Expanders.PstItemExpander:
                    if (pstIngestionTool == PstIngestionTools.CustomEngine)
                    {
                        instance = new CustomEnginePstItemExpander();
                    }
                    else if (pstIngestionTool == PstIngestionTools.Aspose || isOst2013)
                    {
                        instance = new AsposePstItemExpander();
                    }
                    else
                    {
                        instance = new PstNetPstItemExpander();
                    }
                    break;
                case Expanders.MsgExpander:
                    instance = new MsgFileExpander();
                    break;
                case Expanders.MimeMessageExpander:
                    instance = new MimeFileExpander();
                    break;
                case Expanders.NsfExpander:
                    instance = new NsfExpander();
                    break;
                case Expanders.NsfItemExpander:
                    instance = new NsfItemExpander();
                    break;
                case Expanders.IcsExpander:
                    instance = new IcsExpander();
                    break;
                case Expanders.Bz2Expander:
                    instance = new BZip2Expander();
                    break;
                case Expanders.GzExpander:
                    instance = new GZipExpander();
                    break;
                case Expanders.RarExpander:
                    instance = new RarExpanderV2();
                    break;
                case Expanders.ZExpander:
                    instance = new ZExpander();
                    break;
                case Expanders.PkExpander:
                    // The zip category and the "pk" scheme are both handled by the 7-Zip expander.
                    instance = new SevenZipExpander(); // PKWare zip format matches 7zip format
                    break;
                case Expanders.TarExpander:
                    instance = new TarExpander(TarExpander.TarCompressionTypes.None);
                    break;
                case Expanders.TarBzExpander:
                    instance = new TarExpander(TarExpander.TarCompressionTypes.Bz2);
                    break;
                case Expanders.TarGzExpander:
                    instance = new TarExpander(TarExpander.TarCompressionTypes.Gz);
                    break;
                case Expanders.TarZExpander:
                    instance = new TarExpander(TarExpander.TarCompressionTypes.Z);
                    break;
                case Expanders.SevenZipExpander:
                    instance = new SevenZipExpander();
                    break;
                case Expanders.MboxExpander:
                    instance = new MboxExpander();
                    break;
                case Expanders.DbxExpander:
                    instance = new DbxExpander();
                    break;
                case Expanders.E01EncaseExpander:
                    instance = new E01EncaseExpander();
                    break;
                case Expanders.RawForensicImageExpander:
                    instance = new DDRawExpander();
                    break;
                case Expanders.PdfPortfolioExpander:
                    instance = new PdfPortfolioExpander();
                    break;
                case Expanders.PdfExpander:
                    instance = new PdfExpander();
                    break;
                case Expanders.OpenXmlExpander:
                    instance = new OpenXmlExpander();
                    break;
                case Expanders.BiffExpander:
                    instance = new BiffExpander();
                    break;
                case Expanders.BiffPowerPointExpander:
                    instance = new BiffPptExpander();
                    break;
                case Expanders.RtfExpander:
                    instance = new RtfExpander();
                    break;
                case Expanders.UfdrExpander:
                    instance = new UfdrExpander();
                    break;
                // Expanders.None and any unlisted value both produce null, and callers must check
                // for it.
                case Expanders.None:
                    instance = null;
                    break;
                default:
                    instance = null;
                    break;
            }

            // Also, hit up the options...
            if (instance != null)
            {
                // Every non-null expander, not only the PST ones, receives the requested tool, so
                // later stages read the same choice from the expander's options.
                instance.PstExpanderOptions.PstIngestionTool = pstIngestionTool;
            }

            return instance;
        }

        /// <summary>
        /// Retrieves an expander based off a URI
        /// </summary>
        /// <param name="uriPart">A suffix of an internal document URI that may contain an archive/root prefix</param>
        /// <param name="locator">The item identifier within the container (document ID for example)</param>
        /// <returns>Expander that handles the URI, Expanders.None if nothing could be found</returns>
        internal static Expanders GetExpanderForUriPart(string uriPart, out string locator)
        {
            Expanders result;

            // Get the URI scheme (e.g. pk://, pst-att://, msg-att://, mime-att://, etc.)
            // Ex. input: 'pst-att://DEC0626-02.nsf' => output: 'pst-att://'
            int index = uriPart.IndexOf("://", StringComparison.CurrentCulture);

            // Locator = DEC0626-02.nsf
            locator = uriPart.Substring(index + 3);

            // uriScheme = pst-att
            string uriScheme = uriPart.Substring(0, index).ToLower();

            // These schemes must stay in step with the strings returned by GetUriIdentifier, or a
            // URI built there will resolve to None here. Both note schemes resolve to NsfExpander,
            // and both ufdr schemes resolve to UfdrExpander.
            switch (uriScheme)
            {
                case "pst-id":
                    result = Expanders.PstExpander;
                    break;
                case "pst-att":
                    result = Expanders.PstItemExpander;
                    break;
                case "msg-att":
                    result = Expanders.MsgExpander;
                    break;
                case "mime-att":
                    result = Expanders.MimeMessageExpander;
                    break;
                case "note-id":
                    result = Expanders.NsfExpander;
                    break;
                case "note-att":
                    result = Expanders.NsfExpander;
                    break;
                case "pk":
                    result = Expanders.PkExpander;
                    break;
                case "rar":
                    result = Expanders.RarExpander;
                    break;
                case "7z":
                    result = Expanders.SevenZipExpander;
                    break;
                case "bz2":
                    result = Expanders.Bz2Expander;
                    break;
                case "gz":
                    result = Expanders.GzExpander;
                    break;
                case "z":
                    result = Expanders.ZExpander;
                    break;
                case "tar":
                    result = Expanders.TarExpander;
                    break;
                case "tbz":
                    result = Expanders.TarBzExpander;
                    break;
                case "tgz":
                    result = Expanders.TarGzExpander;
                    break;
                case "tz":
                    result = Expanders.TarZExpander;
                    break;
                case "dbx":
                    result = Expanders.DbxExpander;
                    break;
                case "mbx":
                    result = Expanders.MboxExpander;
                    break;
                case "e01":
                    result = Expanders.E01EncaseExpander;
                    break;
                case "dd":
                    result = Expanders.RawForensicImageExpander;
                    break;
                // "pdf" means a portfolio and "pdf-att" means a plain PDF, mirroring
                // GetUriIdentifier.
                case "pdf":
                    result = Expanders.PdfPortfolioExpander;
                    break;
                case "pdf-att":
                    result = Expanders.PdfExpander;
                    break;
                case "oxml":
                    result = Expanders.OpenXmlExpander;
                    break;
                case "biff":
                    result = Expanders.BiffExpander;
                    break;
                case "rtf":
                    result = Expanders.RtfExpander;
                    break;
                case "ics-att":
                    result = Expanders.IcsExpander;
                    break;
                case "ufdr-id":
                    result = Expanders.UfdrExpander;
                    break;
                case "ufdr-att":
                    result = Expanders.UfdrExpander;
                    break;
                default:
                    result = Expanders.None;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Provide a string that identifies the class of object this document is based off substring of the URI 
        /// </summary>
        /// <param name="item">DPS document</param>
        /// <returns></returns>
        internal static string GetUriIdentifier(DpsDocument item)
        {
            // Keyed on the parent's category, because the scheme describes the container the item
            // came out of. Any category not listed returns "unk", which GetExpanderForUriPart maps
            // to Expanders.None.
            switch (item.ParentFileCat)
            {
                case FileCategory.OutlookStore:
                    return "pst-id";
                case FileCategory.OutlookItem:
                    return "pst-att";
                case FileCategory.Ufdr:
                    return "ufdr-id";
                case FileCategory.Communication:
                    return "ufdr-att";
                case FileCategory.LotusNotesStore:
                    return "note-id";
                case FileCategory.LotusNotesItem:
                    return "note-att";
                case FileCategory.Pk:
                    return "pk";
                case FileCategory.Rar:
                    return "rar";
                case FileCategory.SevenZip:
                    return "7z";
                case FileCategory.Tar:
                    return "tar";
                case FileCategory.Z:
                    return "z";
                case FileCategory.Gz:
                    return "gz";
                case FileCategory.Bz2:
                    return "bz2";
                case FileCategory.TarBz2:
                    return "tbz";
                case FileCategory.TarGz:
                    return "tgz";
                case FileCategory.TarZ:
                    return "tz";
                case FileCategory.Mbox:
                    return "mbx";
                case FileCategory.Dbx:
                    return "dbx";
                case FileCategory.PdfPortfolio:
                    return "pdf";
                case FileCategory.Pdf:
                    return "pdf-att";
                case FileCategory.OfficeXml:
                    return "oxml";
                case FileCategory.OfficeBin:
                    return "biff";
                // EMLX and RFC 822 messages share one scheme, so both come back as
                // MimeMessageExpander.
                case FileCategory.MailFileMime:
                    return "mime-att";  // Compound
                case FileCategory.MailFileMsg:
                    return "msg-att";
                case FileCategory.EncaseImage:
                    return "e01";
                case FileCategory.RawForensicImage:
                    return "dd";
                case FileCategory.Rtf:
                    return "rtf";
                case FileCategory.Ics:
                    return "ics-att";
                default:
                    return "unk";
            }
        }
    }

    /// <summary>
    /// Aspects of behavior relating to the extraction process
    /// </summary>
    public static class ExpanderExtensions
    {
        /// <summary>
        /// Provides support to handle document attachments ('proper noun' attachments possible for compound) similarly to what we do for EML/MSG,
        /// i.e., save attachments as seperate documents
        /// </summary>
        /// <param name="expander"></param>
        /// <returns></returns>
        public static bool IsCompoundDocument(this Expanders expander)
        {
            switch (expander)
            {
                case Expanders.OpenXmlExpander:
                case Expanders.OpenDocExpander:
                case Expanders.BiffExpander:
                case Expanders.BiffPowerPointExpander:
                case Expanders.PdfExpander:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Raw (dd) and E01 images are the only expanders treated as forensic images.
        /// </summary>
        public static bool IsForensicImage(this Expanders expander)
        {
            return expander == Expanders.RawForensicImageExpander ||
                   expander == Expanders.E01EncaseExpander;
        }

        // Supported for URI passwords (Key/Value pairs)
        public static bool SupportsUriPasswords(this Expanders expander)
        {
            // Include anything that is a compound thing like PDF
            // Also include any type of archive that can be unpacked
            return IsCompoundDocument(expander) ||
                   expander == Expanders.PdfPortfolioExpander ||
                   expander == Expanders.SevenZipExpander ||
                   expander == Expanders.PkExpander ||
                   expander == Expanders.OpenXmlExpander ||
                   expander == Expanders.RarExpander;
        }
    }

    public static class MessageClassExtensions
    {
        /// <summary>
        /// Appointments, appointment exceptions and meeting requests all count as calendar items.
        /// </summary>
        public static bool IsAppointment(this MessageClassMappings mapping)
        {
            switch (mapping)
            {
                case MessageClassMappings.Appointment:
                case MessageClassMappings.AppointmentException:
                case MessageClassMappings.MeetingRequest:
                    return true;

            }
            return false;
        }

        //GA05347_1800 - Casting memo header utf-8 when it is stored in incorrect encoding
        public static bool IsHtmlUTF8Encoded(this string htmlContent, out bool byteCheckRequired)
        {
            // Matches lazily from the first "<meta" up to the next ">" after its closing bracket.
            // Only this first match is inspected, so a charset declared in a later meta tag is not
            // seen.
            Regex htmlRegex = new Regex("<meta[^>]*>(.*?)>", RegexOptions.Multiline | RegexOptions.Singleline | RegexOptions.IgnoreCase); // Added RegexOptions.Multiline to support the test.            
            Match match = htmlRegex.Match(htmlContent);
            bool isHtmlUTF8Encoded = false;
            bool hasEncoding = false;
            byteCheckRequired = false;

            if (match.Success)
            {
                // Groups holds the whole match and the captured text. The charset text can appear
                // in either one, and the first group naming utf-8 ends the search.
                foreach (Group group in match.Groups)
                {
                    if (group.Value.IndexOf("charset", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        hasEncoding = true;
                        if (group.Value.IndexOf("utf-8", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            isHtmlUTF8Encoded = true;
                            break;
                        }
                    }
                }
            }

            // Only when no charset was declared does the content itself decide. Characters outside
            // Latin-1 and code page 437 are then treated as UTF-8, and byteCheckRequired tells the
            // caller the guess still needs confirming against the bytes.
            if (!hasEncoding && htmlContent.IsUnicode())
            {
                isHtmlUTF8Encoded = true;
                byteCheckRequired = true;
            }

            return isHtmlUTF8Encoded;
        }

        public static bool IsUnicode(this string content)
        {
            // Removes every character from U+0000 to U+00FF, so Latin-1 text such as "café" is
            // stripped to empty and returns false. Only what remains is tested against code page
            // 437.
            String strippedContent = Regex.Replace(content, @"[\u0000-\u00FF]+", String.Empty);
            // Example: "日本" survives the strip and cannot be encoded in 437, so this returns true.
            // A box-drawing character such as U+2500 survives the strip but exists in 437, so it
            // alone returns false.
            return !string.IsNullOrEmpty(strippedContent) && HasUnicode(strippedContent);
        }

        private static bool HasUnicode(string content)
        {
            // Code page 437 with exception fallbacks: any character it cannot encode is treated as Unicode.
            Encoding enc437 = Encoding.GetEncoding(437, new EncoderExceptionFallback(), new DecoderExceptionFallback());
            bool hasException = false;
            try
            {
                enc437.GetBytes(content);
                hasException = false;
            }
            catch (EncoderFallbackException)
            {
                hasException = true;
            }

            return hasException;
        }
    }

    /// <summary>
    /// Extension methods to get a valid DateTime from a DateTime string
    /// </summary>
    public static class DpsDateTimeExtensions
    {
        /// <summary>
        /// Evaluated once, when the type is first used: the current UTC time minus 20 minutes. It
        /// stays fixed for the life of the process unless a caller assigns it, so dates that fall
        /// after startup can later be rejected as being in the future.
        /// </summary>
        public static DateTime MaxValidDateTime { get; set; } = DateTime.UtcNow.AddMinutes(-20);

        /// <summary>
        /// Returns the provided datetime value as UTC. Datetime.MinValue returned when returned UTC datetime more than MaxValidDateTime or current dateTime is empty/invalid.
        /// </summary>
        /// <param name="t"></param>
        /// <param name="unspecifiedIsUtc"></param>
        /// <param name="invalidDate"></param>
        /// <returns></returns>
        public static DateTime SanitizeDateTime(this DateTime t, bool unspecifiedIsUtc = false, DateTime invalidDate = default(DateTime))
        {
            // The out argument overwrites t. On failure the caller gets DateTime.MinValue, never
            // the partly converted value.
            if (!t.ToValidUniversalTime(out t, unspecifiedIsUtc, invalidDate))
            {
                return DateTime.MinValue;

            }
            return t;

        }

        /// <summary>
        /// Converts a DateTime string with unknown timezone to system .Net DateTime format (universal).            
        /// Returns a bool as a replacement to null_result on failure
        /// </summary>
        /// <returns>True if the string parsed to a valid universal DateTime</returns>
        public static bool ParseAndValidateDateTime(this string s, out DateTime result, bool unspecifiedIsUtc = false, DateTime invalidDate = default(DateTime))
        {
            // TryParse uses the current culture, so a string like "03/04/2020" parses differently
            // by machine locale. Validation runs only if parsing succeeds. On a parse failure
            // result is left at DateTime.MinValue.
            return DateTime.TryParse(s, out result) && result.ToValidUniversalTime(out result, unspecifiedIsUtc, invalidDate);
        }

        /// <summary>
        /// Determines universal time
        /// </summary>
        /// <param name="t"></param>
        /// <param name="result"></param>
        /// <param name="unspecifiedIsUtc"></param>
        /// <param name="invalidDate"></param>
        /// <returns></returns>
        public static bool ToValidUniversalTime(this DateTime t, out DateTime result, bool unspecifiedIsUtc = false, DateTime invalidDate = default(DateTime))
        {
            // invalidDate defaults to DateTime.MinValue, so by default this is a single check. A
            // caller-supplied sentinel lets a source-specific "no date" value be rejected the same
            // way. The check runs before any conversion, so the sentinel is compared in its
            // original kind.
            if (t == DateTime.MinValue || t == invalidDate)
            {
                result = DateTime.MinValue;
                return false;
            }

            switch (t.Kind)
            {
                case DateTimeKind.Utc: result = t; break;
                case DateTimeKind.Local: result = t.ToUniversalTime(); break;
                // Unspecified kind is treated as local time by ToUniversalTime, so it is shifted
                // by the machine's offset. Pass unspecifiedIsUtc to keep the clock value and only
                // relabel it as UTC. For example, 10:00 Unspecified on a UTC-5 machine becomes
                // 15:00 UTC by default and 10:00 UTC with the flag.
                default: result = unspecifiedIsUtc ? DateTime.SpecifyKind(t, DateTimeKind.Utc) : t.ToUniversalTime(); break;
            }

            // A date counts as valid only if it is strictly earlier than MaxValidDateTime. A
            // converted value equal to or later than that cutoff still comes back through result,
            // but the method returns false.
            return result < MaxValidDateTime;
        }

        public static bool ToValidUniversalTime(this DateTime? t, out DateTime result, bool unspecifiedIsUtc = false, DateTime invalidDate = default(DateTime))
        {
            // A null value becomes DateTime.MinValue here, so it always yields false with a
            // MinValue result.
            return t.GetValueOrDefault().ToValidUniversalTime(out result, unspecifiedIsUtc, invalidDate);
        }
    }

    public static class DpsStringExtensions
    {
        /// <summary>
        /// Returns an empty string for strings containing only white space, commas, periods, colons, semicolons and hyphens.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string SanitizeAddress(this string s)
        {
            // Null, empty and whitespace-only input all normalize to String.Empty, never to null.
            if (String.IsNullOrWhiteSpace(s))
                return String.Empty;

            string pattern = @"^[\s,.:;-]+$";
            Regex rg = new Regex(pattern, RegexOptions.Singleline | RegexOptions.Multiline);
            // With Multiline, ^ and $ also match at line breaks, so the whole string is emptied if
            // any single line consists only of these punctuation characters.
            return rg.IsMatch(s) ? String.Empty : s;
        }

        /// <summary>
        /// Remove non-printable / invalid characters from strings
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string SanitizeMetadata(this string s)
        {
            // Null or empty input is returned unchanged, so null stays null.
            if (!string.IsNullOrEmpty(s))
            {
                // NULs are removed everywhere first, so the prefix checks below see the text
                // without them.
                if (s.Contains("\u0000"))
                    s = s.Replace("\u0000", string.Empty);

                if (s.StartsWith("\u0001\n"))
                    s = s.TrimStart(new char[] { '\u0001', '\u000a' });

                if (s.StartsWith("\u0001\v"))
                    s = s.TrimStart(new char[] { '\u0001', '\u000b' });
            }

            return s;
        }

        /// <summary>
        /// Converts a byte array to its string form in a specific encoding.
        /// </summary>
        /// <param name="enc"></param>
        /// <param name="inputData"></param>
        /// <returns></returns>
        public static string GetEncodedString(Encoding enc, byte[] inputData)
        {
            return enc.GetString(inputData);
        }

        /// <summary>
        /// Converts a regular string to a string in a specific encoding. 
        /// </summary>
        /// <param name="enc"></param>
        /// <param name="inputData"></param>
        /// <returns></returns>
        public static string GetEncodedString(this Encoding enc, string inputData)
        {
            byte[] data = enc.GetBytes(inputData);
            // Encoding and then decoding with the same encoding replaces characters it cannot
            // represent using that encoding's fallback. With the ASCII default, for example, "é"
            // becomes "?".
            return enc.GetString(data);
        }

        /// <summary>
        /// Converts between encoding schemes
        /// </summary>
        /// <param name="sourceEnc"></param>
        /// <param name="targetEnc"></param>
        /// <param name="inputData"></param>
        /// <returns></returns>
        public static string ConvertString(Encoding sourceEnc, Encoding targetEnc, string inputData)
        {
            string result = string.Empty;

            try
            {
                string strInput = inputData;

                // Characters the source encoding cannot represent are already substituted at this
                // step, before conversion.
                byte[] sourceBytes = sourceEnc.GetBytes(strInput);

                // Encoding.Convert decodes with the source encoding and re-encodes with the
                // target, so characters missing from the target are replaced by the target's
                // fallback.
                byte[] targetBytes = Encoding.Convert(sourceEnc, targetEnc, sourceBytes);

                char[] char1 = new char[targetEnc.GetCharCount(targetBytes, 0, targetBytes.Length)];

                targetEnc.GetChars(targetBytes, 0, targetBytes.Length, char1, 0);

                result = new string(char1);

            }
            catch (Exception e)
            {
                // A failure is logged and an empty string is returned, which callers cannot tell
                // apart from converting empty input.
                Log.Warning($"Failed to convert file encoding from {sourceEnc} to {targetEnc}. {e.ToLogMessage()}");
            }

            return result;
        }
    }
}
