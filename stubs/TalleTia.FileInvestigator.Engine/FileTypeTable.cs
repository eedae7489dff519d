// Stand-in for the File Investigator engine's type database: the file types this stand-in can
// recognise by signature, with their description, MIME types and extensions. The numbers are the
// engine's file type numbers that the project's code names.
using System.Collections.Generic;

namespace TalleTia.FileInvestigator
{
    internal sealed class FileTypeRecord
    {
        public FileTypeRecord(int id, string name, string mime, params string[] extensions)
        {
            Id = id;
            Name = name;
            Mimes = string.IsNullOrEmpty(mime) ? new string[0] : new[] { mime };
            Extensions = extensions;
        }

        public int Id { get; }
        public string Name { get; }
        public string[] Mimes { get; }
        public string[] Extensions { get; }
    }

    internal static class FileTypeTable
    {
        public const int TextFile = 3, Gif = 4, Bmp = 5, PkZip = 12, Gzip = 44, Cab = 99, ExcelOle = 111,
            OutlookMessage = 148, PowerPointOle = 164, Jpeg = 185, WordOle = 229, PdfDocument = 258,
            MsRtf = 269, CompoundDocument = 274, HtmlDocument = 315, EmptyFile = 316, TiffIntel = 321,
            PstAnsi = 336, XmlDocument = 342, InternetMessage = 703, BerkeleyMailbox = 862, OstAnsi = 920,
            PngImage = 965, UnixCompress = 1088, MsOutlookExpressDatabase = 1203, RarArchive = 1252,
            InternetMessageMime = 1262, BzipV2 = 1426, JavaArchive = 1432, EnCaseSegment = 1440,
            SevenZip = 1519, CalendarFile = 2072, WordOpenXml = 2208, ExcelOpenXml = 2209,
            PowerPointOpenXml = 2210, GnuTar = 2313, PosixTar = 2314, OpenDocumentPresentation = 2496,
            OpenDocumentSpreadsheet = 2498, OpenDocumentText = 2500, PstUnicode = 2724,
            PkZipEncrypted = 3176, EncryptedStorage = 3642, WipedDataZeroes = 4103, HardDiskImageMbr = 4104, WordWithMacros = 4216,
            WordTemplate = 4217, WordMacrosTemplate = 4218, ExcelWithMacros = 4219, ExcelTemplate = 4220,
            ExcelMacrosTemplate = 4221, PowerPointWithMacros = 4222, PowerPointTemplate = 4223,
            PowerPointSlides = 4224, PowerPointSlidesMacros = 4225, Ost2003 = 4560, Ost2013 = 4561,
            EnCaseSegmentV2 = 4620, TiffMotorola = 146, Ufdr = 5023;

        /// <summary>The highest type number of this stand-in's database.</summary>
        public const int MaxId = Ufdr;

        public static readonly Dictionary<int, FileTypeRecord> Records = Build(
            new FileTypeRecord(TextFile, "Text File", "text/plain", "TXT", "ASC", "TEXT"),
            new FileTypeRecord(Gif, "Graphics Interchange Format", "image/gif", "GIF"),
            new FileTypeRecord(Bmp, "Microsoft Windows Bitmap", "image/bmp", "BMP", "DIB"),
            new FileTypeRecord(PkZip, "PKZIP Archive", "application/zip", "ZIP"),
            new FileTypeRecord(Gzip, "GZIP Unix Archive", "application/gzip", "GZ", "TGZ"),
            new FileTypeRecord(Cab, "Microsoft Windows Cabinet Archive", "application/vnd.ms-cab-compressed", "CAB"),
            new FileTypeRecord(ExcelOle, "Microsoft Excel Worksheet (OLE)", "application/vnd.ms-excel", "XLS", "XLT"),
            new FileTypeRecord(TiffMotorola, "Tag Image File Format (Motorola)", "image/tiff", "TIF", "TIFF"),
            new FileTypeRecord(OutlookMessage, "Microsoft Outlook Message", "application/vnd.ms-outlook", "MSG"),
            new FileTypeRecord(PowerPointOle, "Microsoft PowerPoint Slides (OLE)", "application/vnd.ms-powerpoint", "PPT", "PPS", "POT"),
            new FileTypeRecord(Jpeg, "JPEG File Interchange Format Picture", "image/jpeg", "JPG", "JPEG", "JPE"),
            new FileTypeRecord(WordOle, "Microsoft Word 97-2003 Document (OLE)", "application/msword", "DOC", "DOT"),
            new FileTypeRecord(PdfDocument, "Adobe Portable Document Format", "application/pdf", "PDF"),
            new FileTypeRecord(MsRtf, "Microsoft Rich Text Format", "application/rtf", "RTF"),
            new FileTypeRecord(CompoundDocument, "Microsoft Compound Document (OLE)", "application/x-ole-storage", "OLE"),
            new FileTypeRecord(HtmlDocument, "HyperText Markup Language", "text/html", "HTM", "HTML"),
            new FileTypeRecord(EmptyFile, "Empty File", "", ""),
            new FileTypeRecord(TiffIntel, "Tag Image File Format (Intel)", "image/tiff", "TIF", "TIFF"),
            new FileTypeRecord(PstAnsi, "Microsoft Outlook Personal Folders (97-2002)", "application/vnd.ms-outlook-pst", "PST"),
            new FileTypeRecord(XmlDocument, "Extensible Markup Language", "text/xml", "XML"),
            new FileTypeRecord(InternetMessage, "Internet Message", "message/rfc822", "EML", "MSG", "TXT"),
            new FileTypeRecord(BerkeleyMailbox, "Berkeley Unix Mailbox", "application/mbox", "MBOX", "MBX"),
            new FileTypeRecord(OstAnsi, "Microsoft Outlook Offline Folders (97-2002)", "application/vnd.ms-outlook", "OST"),
            new FileTypeRecord(PngImage, "Portable Network Graphics Bitmap", "image/png", "PNG"),
            new FileTypeRecord(UnixCompress, "Unix Compress Archive", "application/x-compress", "Z"),
            new FileTypeRecord(MsOutlookExpressDatabase, "Microsoft Outlook Express Database", "", "DBX"),
            new FileTypeRecord(RarArchive, "RAR Compressed Archive", "application/vnd.rar", "RAR"),
            new FileTypeRecord(InternetMessageMime, "Internet Message (MIME)", "message/rfc822", "EML", "MHT"),
            new FileTypeRecord(BzipV2, "BZIP2 Archive", "application/x-bzip2", "BZ2", "TBZ2"),
            new FileTypeRecord(JavaArchive, "Java Archive", "application/java-archive", "JAR"),
            new FileTypeRecord(EnCaseSegment, "EnCase Evidence File Segment", "", "E01"),
            new FileTypeRecord(SevenZip, "7-Zip Archive", "application/x-7z-compressed", "7Z"),
            new FileTypeRecord(CalendarFile, "iCalendar File", "text/calendar", "ICS", "VCS"),
            new FileTypeRecord(WordOpenXml, "Microsoft Word 2007-2010 Document (Open XML)", "application/vnd.openxmlformats-officedocument.wordprocessingml.document", "DOCX"),
            new FileTypeRecord(ExcelOpenXml, "Microsoft Excel 2007-2010 Workbook (Open XML)", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "XLSX"),
            new FileTypeRecord(PowerPointOpenXml, "Microsoft PowerPoint 2007-2010 Presentation (Open XML)", "application/vnd.openxmlformats-officedocument.presentationml.presentation", "PPTX"),
            new FileTypeRecord(GnuTar, "GNU Tar Archive", "application/x-tar", "TAR"),
            new FileTypeRecord(PosixTar, "POSIX Tar Archive", "application/x-tar", "TAR"),
            new FileTypeRecord(OpenDocumentPresentation, "OpenDocument Presentation", "application/vnd.oasis.opendocument.presentation", "ODP"),
            new FileTypeRecord(OpenDocumentSpreadsheet, "OpenDocument Spreadsheet", "application/vnd.oasis.opendocument.spreadsheet", "ODS"),
            new FileTypeRecord(OpenDocumentText, "OpenDocument Text", "application/vnd.oasis.opendocument.text", "ODT"),
            new FileTypeRecord(PstUnicode, "Microsoft Outlook Personal Folders (2003-2007)", "application/vnd.ms-outlook-pst", "PST"),
            new FileTypeRecord(PkZipEncrypted, "PKZIP Encrypted Archive", "application/zip", "ZIP"),
            new FileTypeRecord(EncryptedStorage, "Microsoft Encrypted Structured Storage Object", "application/x-ole-storage", ""),
            new FileTypeRecord(WipedDataZeroes, "Wiped Data (Zeroes)", "", ""),
            new FileTypeRecord(HardDiskImageMbr, "Hard Disk Image (MBR)", "", "DD", "IMG", "001"),
            new FileTypeRecord(WordWithMacros, "Microsoft Word 2007-2010 Document with Macros", "application/vnd.ms-word.document.macroEnabled.12", "DOCM"),
            new FileTypeRecord(WordTemplate, "Microsoft Word 2007-2010 Template", "application/vnd.openxmlformats-officedocument.wordprocessingml.template", "DOTX"),
            new FileTypeRecord(WordMacrosTemplate, "Microsoft Word 2007-2010 Template with Macros", "application/vnd.ms-word.template.macroEnabled.12", "DOTM"),
            new FileTypeRecord(ExcelWithMacros, "Microsoft Excel 2007-2010 Workbook with Macros", "application/vnd.ms-excel.sheet.macroEnabled.12", "XLSM"),
            new FileTypeRecord(ExcelTemplate, "Microsoft Excel 2007-2010 Template", "application/vnd.openxmlformats-officedocument.spreadsheetml.template", "XLTX"),
            new FileTypeRecord(ExcelMacrosTemplate, "Microsoft Excel 2007-2010 Template with Macros", "application/vnd.ms-excel.template.macroEnabled.12", "XLTM"),
            new FileTypeRecord(PowerPointWithMacros, "Microsoft PowerPoint 2007-2010 Presentation with Macros", "application/vnd.ms-powerpoint.presentation.macroEnabled.12", "PPTM"),
            new FileTypeRecord(PowerPointTemplate, "Microsoft PowerPoint 2007-2010 Template", "application/vnd.openxmlformats-officedocument.presentationml.template", "POTX"),
            new FileTypeRecord(PowerPointSlides, "Microsoft PowerPoint 2007-2010 Slide Show", "application/vnd.openxmlformats-officedocument.presentationml.slideshow", "PPSX"),
            new FileTypeRecord(PowerPointSlidesMacros, "Microsoft PowerPoint 2007-2010 Slide Show with Macros", "application/vnd.ms-powerpoint.slideshow.macroEnabled.12", "PPSM"),
            new FileTypeRecord(Ost2003, "Microsoft Outlook Offline Folders (2003-2010)", "application/vnd.ms-outlook", "OST"),
            new FileTypeRecord(Ost2013, "Microsoft Outlook Offline Folders (2013)", "application/vnd.ms-outlook", "OST"),
            new FileTypeRecord(EnCaseSegmentV2, "EnCase Evidence File Segment (Version 2)", "", "EX01"),
            new FileTypeRecord(Ufdr, "Universal Forensic Extraction Device Report", "application/zip", "UFDR"));

        private static Dictionary<int, FileTypeRecord> Build(params FileTypeRecord[] records)
        {
            var map = new Dictionary<int, FileTypeRecord>();
            foreach (var r in records)
            {
                map.Add(r.Id, r);
            }
            return map;
        }
    }
}
