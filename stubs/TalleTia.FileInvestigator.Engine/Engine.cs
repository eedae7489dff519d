// Stand-in for TalleTia.FileInvestigator.Engine, the managed wrapper of the native File
// Investigator file-signature engine (not served by any registry). It identifies a file by its
// content signature (magic numbers, container structure, text heuristics) for the formats in its
// FileTypeTable, and answers description look-ups from that table. Key is taken as given: the
// stand-in holds no key database.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace TalleTia.FileInvestigator
{
    public class Engine
    {
        /// <summary>How much of a file is read for signature and text checks.</summary>
        private const int ScanLimit = 16 * 1024 * 1024;

        public string Key { get; set; }
        public AnalysisStagesOptions AnalysisStages { get; set; }
        public AddChecksumHashOptions AddChecksumHash { get; set; }
        public AddDirectoriesOptions AddDirectories { get; set; }
        public GetDetailsOptions GetDetails { get; set; }
        public ProcessFlagsOptions ProcessFlags { get; set; }
        public int TextFileSearchDepth { get; set; }

        /// <summary>Type number found by the last IdentifyFileNET; 0 when unidentified.</summary>
        public int DescriptionNumber { get; private set; }
        public AccuracyLevels AccuracyLevel { get; private set; }

        public string DescName { get; private set; }
        public string[] DescValidExtensionsName { get; private set; } = new string[0];
        public string[] DescValidMIMEsName { get; private set; } = new string[0];
        public uint DescContentFlags { get; private set; }
        public uint DescPlatformFlags { get; private set; }
        public uint DescStorageFlags { get; private set; }

        public string BackgroundOriginator { get; private set; }
        public string BackgroundNotes { get; private set; }
        public string BackgroundViewSW { get; private set; }
        public string BackgroundEditSW { get; private set; }
        public string BackgroundConvertSW { get; private set; }
        public string BackgroundReferences { get; private set; }

        /// <summary>Identifies the file at path (a \\?\ long-path prefix is accepted).</summary>
        public ErrorReturnCodes IdentifyFileNET(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return ErrorReturnCodes.BadOrEmptyParameter;
            }
            var local = StripLongPathPrefix(path);
            if (!File.Exists(local))
            {
                return ErrorReturnCodes.FileNotFound;
            }
            try
            {
                using (var stream = new FileStream(local, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return Identify(local, stream);
                }
            }
            catch (IOException)
            {
                return ErrorReturnCodes.ReadingFileFailed;
            }
            catch (UnauthorizedAccessException)
            {
                return ErrorReturnCodes.ReadingFileFailed;
            }
        }

        /// <summary>Identifies the first length bytes of buffer; name is used only as the file name.</summary>
        public ErrorReturnCodes IdentifyFileNET(string name, byte[] buffer, uint length)
        {
            if (buffer == null || length > buffer.Length)
            {
                return ErrorReturnCodes.BadOrEmptyParameter;
            }
            using (var stream = new MemoryStream(buffer, 0, (int)length, false))
            {
                return Identify(name, stream);
            }
        }

        /// <summary>
        /// Loads the description of a type number into the Desc* properties. The numbers 0
        /// (unidentified) to the table's highest are all answered (a number the stand-in has no
        /// record for gets a bare record with no extension or MIME type), so callers can probe
        /// them in a row.
        /// </summary>
        public ErrorReturnCodes GetDescriptionNET(int fileType, int options)
        {
            if (fileType < 0 || fileType > FileTypeTable.MaxId)
            {
                return ErrorReturnCodes.DescriptionsNotFound;
            }
            FileTypeTable.Records.TryGetValue(fileType, out var record);
            DescName = record?.Name ?? (fileType == 0 ? "Unidentified" : $"File type {fileType}");
            DescValidExtensionsName = record?.Extensions ?? new string[0];
            DescValidMIMEsName = record?.Mimes ?? new string[0];
            DescContentFlags = 0;
            DescPlatformFlags = 0;
            DescStorageFlags = 0;
            return ErrorReturnCodes.Success;
        }

        /// <summary>The stand-in's database has no background texts; they are all empty.</summary>
        public ErrorReturnCodes GetBackgroundNET(int fileType)
        {
            if (fileType < 1 || fileType > FileTypeTable.MaxId)
            {
                return ErrorReturnCodes.DatabaseRecordNotFound;
            }
            BackgroundOriginator = BackgroundNotes = BackgroundViewSW = BackgroundEditSW =
                BackgroundConvertSW = BackgroundReferences = string.Empty;
            return ErrorReturnCodes.Success;
        }

        private ErrorReturnCodes Identify(string name, Stream stream)
        {
            var head = new byte[(int)Math.Min(stream.Length, ScanLimit)];
            stream.Position = 0;
            int read = 0, n;
            while (read < head.Length && (n = stream.Read(head, read, head.Length - read)) > 0)
            {
                read += n;
            }

            var (type, accuracy) = Detect(name, stream, head);
            DescriptionNumber = type;
            AccuracyLevel = accuracy;
            return ErrorReturnCodes.Success;
        }

        private (int, AccuracyLevels) Detect(string name, Stream stream, byte[] b)
        {
            if (b.Length == 0)
            {
                return (FileTypeTable.EmptyFile, AccuracyLevels.Extremly);
            }
            if (b.Length >= 512 && b.All(x => x == 0))
            {
                return (FileTypeTable.WipedDataZeroes, AccuracyLevels.Highest);
            }
            if (StartsWith(b, 0, 0x50, 0x4B, 0x03, 0x04))
            {
                return (DetectZip(name, stream, b), AccuracyLevels.Extremly);
            }
            if (StartsWith(b, 0, (byte)'7', (byte)'z', 0xBC, 0xAF, 0x27, 0x1C))
            {
                return (FileTypeTable.SevenZip, AccuracyLevels.Extremly);
            }
            if (StartsWith(b, 0, 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1))
            {
                return (DetectOle(b), AccuracyLevels.Extremly);
            }
            if (StartsWith(b, 0, (byte)'%', (byte)'P', (byte)'D', (byte)'F', (byte)'-'))
            {
                return (FileTypeTable.PdfDocument, AccuracyLevels.Extremly);
            }
            if (StartsWith(b, 0, (byte)'!', (byte)'B', (byte)'D', (byte)'N') && b.Length > 11)
            {
                return (DetectOutlookStore(b), AccuracyLevels.Extremly);
            }
            if (StartsWith(b, 0, (byte)'R', (byte)'a', (byte)'r', (byte)'!', 0x1A, 0x07))
            {
                return (FileTypeTable.RarArchive, AccuracyLevels.Extremly);
            }
            if (StartsWith(b, 0, (byte)'E', (byte)'V', (byte)'F', 0x09, 0x0D, 0x0A, 0xFF, 0x00))
            {
                return (FileTypeTable.EnCaseSegment, AccuracyLevels.Extremly);
            }
            if (StartsWith(b, 0, (byte)'E', (byte)'V', (byte)'F', (byte)'2', 0x0D, 0x0A, 0x81, 0x00))
            {
                return (FileTypeTable.EnCaseSegmentV2, AccuracyLevels.Extremly);
            }
            if (StartsWith(b, 0, 0xCF, 0xAD, 0x12, 0xFE))
            {
                return (FileTypeTable.MsOutlookExpressDatabase, AccuracyLevels.Extremly);
            }
            if (StartsWith(b, 0, (byte)'M', (byte)'S', (byte)'C', (byte)'F', 0, 0, 0, 0))
            {
                return (FileTypeTable.Cab, AccuracyLevels.Highest);
            }
            if (b.Length > 262 && StartsWith(b, 257, (byte)'u', (byte)'s', (byte)'t', (byte)'a', (byte)'r'))
            {
                return (b[262] == (byte)' ' ? FileTypeTable.GnuTar : FileTypeTable.PosixTar, AccuracyLevels.Highest);
            }
            if (StartsWith(b, 0, 0x1F, 0x8B, 0x08))
            {
                return (FileTypeTable.Gzip, AccuracyLevels.Highest);
            }
            if (StartsWith(b, 0, (byte)'B', (byte)'Z', (byte)'h'))
            {
                return (FileTypeTable.BzipV2, AccuracyLevels.Highest);
            }
            if (StartsWith(b, 0, 0x1F, 0x9D))
            {
                return (FileTypeTable.UnixCompress, AccuracyLevels.Highest);
            }
            if (StartsWith(b, 0, 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A))
            {
                return (FileTypeTable.PngImage, AccuracyLevels.Extremly);
            }
            if (StartsWith(b, 0, 0xFF, 0xD8, 0xFF))
            {
                return (FileTypeTable.Jpeg, AccuracyLevels.Highest);
            }
            if (StartsWith(b, 0, (byte)'G', (byte)'I', (byte)'F', (byte)'8'))
            {
                return (FileTypeTable.Gif, AccuracyLevels.Highest);
            }
            if (StartsWith(b, 0, (byte)'I', (byte)'I', 0x2A, 0x00))
            {
                return (FileTypeTable.TiffIntel, AccuracyLevels.Highest);
            }
            if (StartsWith(b, 0, (byte)'M', (byte)'M', 0x00, 0x2A))
            {
                return (FileTypeTable.TiffMotorola, AccuracyLevels.Highest);
            }
            if (StartsWith(b, 0, (byte)'B', (byte)'M') && b.Length > 14 && BitConverter.ToUInt32(b, 2) == b.Length)
            {
                return (FileTypeTable.Bmp, AccuracyLevels.Highest);
            }
            if (StartsWith(b, 0, (byte)'{', (byte)'\\', (byte)'r', (byte)'t', (byte)'f'))
            {
                return (FileTypeTable.MsRtf, AccuracyLevels.Extremly);
            }
            if (b.Length >= 512 && b[510] == 0x55 && b[511] == 0xAA && IsPartitionTable(b))
            {
                return (FileTypeTable.HardDiskImageMbr, AccuracyLevels.Good);
            }
            if (LooksLikeText(b))
            {
                return DetectText(b);
            }
            return (0, AccuracyLevels.Unidentified);
        }

        /// <summary>Office Open XML, OpenDocument, Java and UFDR packages are told apart by their parts.</summary>
        private static int DetectZip(string name, Stream stream, byte[] head)
        {
            // General purpose flag bit 0 of the first local header marks an encrypted entry.
            bool encrypted = head.Length > 7 && (head[6] & 1) != 0;
            try
            {
                stream.Position = 0;
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Read, true))
                {
                    var names = zip.Entries.Select(e => e.FullName).ToList();
                    bool Has(string part) => names.Any(n => n.Equals(part, StringComparison.OrdinalIgnoreCase));

                    var mimetype = zip.GetEntry("mimetype");
                    if (mimetype != null)
                    {
                        using (var reader = new StreamReader(mimetype.Open(), Encoding.ASCII))
                        {
                            switch (reader.ReadToEnd().Trim())
                            {
                                case "application/vnd.oasis.opendocument.text": return FileTypeTable.OpenDocumentText;
                                case "application/vnd.oasis.opendocument.spreadsheet": return FileTypeTable.OpenDocumentSpreadsheet;
                                case "application/vnd.oasis.opendocument.presentation": return FileTypeTable.OpenDocumentPresentation;
                            }
                        }
                    }

                    var contentTypes = zip.GetEntry("[Content_Types].xml");
                    if (contentTypes != null)
                    {
                        string ct;
                        using (var reader = new StreamReader(contentTypes.Open(), Encoding.UTF8))
                        {
                            ct = reader.ReadToEnd();
                        }
                        if (names.Any(n => n.StartsWith("word/", StringComparison.OrdinalIgnoreCase)))
                        {
                            bool template = ct.Contains("wordprocessingml.template") || ct.Contains("word.template.macroEnabled");
                            bool macros = ct.Contains("macroEnabled") || Has("word/vbaProject.bin");
                            return template ? (macros ? FileTypeTable.WordMacrosTemplate : FileTypeTable.WordTemplate)
                                            : (macros ? FileTypeTable.WordWithMacros : FileTypeTable.WordOpenXml);
                        }
                        if (names.Any(n => n.StartsWith("xl/", StringComparison.OrdinalIgnoreCase)))
                        {
                            bool template = ct.Contains("spreadsheetml.template") || ct.Contains("excel.template.macroEnabled");
                            bool macros = ct.Contains("macroEnabled") || Has("xl/vbaProject.bin");
                            return template ? (macros ? FileTypeTable.ExcelMacrosTemplate : FileTypeTable.ExcelTemplate)
                                            : (macros ? FileTypeTable.ExcelWithMacros : FileTypeTable.ExcelOpenXml);
                        }
                        if (names.Any(n => n.StartsWith("ppt/", StringComparison.OrdinalIgnoreCase)))
                        {
                            bool macros = ct.Contains("macroEnabled") || Has("ppt/vbaProject.bin");
                            if (ct.Contains("presentationml.template") || ct.Contains("template.macroEnabled"))
                                return FileTypeTable.PowerPointTemplate;
                            if (ct.Contains("presentationml.slideshow") || ct.Contains("slideshow.macroEnabled"))
                                return macros ? FileTypeTable.PowerPointSlidesMacros : FileTypeTable.PowerPointSlides;
                            return macros ? FileTypeTable.PowerPointWithMacros : FileTypeTable.PowerPointOpenXml;
                        }
                    }

                    if (Has("report.xml") && string.Equals(Path.GetExtension(name), ".ufdr", StringComparison.OrdinalIgnoreCase))
                    {
                        return FileTypeTable.Ufdr;
                    }
                    if (Has("META-INF/MANIFEST.MF"))
                    {
                        return FileTypeTable.JavaArchive;
                    }
                }
            }
            catch (InvalidDataException)
            {
                // A damaged or partial zip is still a zip by its signature.
            }
            return encrypted ? FileTypeTable.PkZipEncrypted : FileTypeTable.PkZip;
        }

        /// <summary>OLE2 compound files are told apart by the names of their streams.</summary>
        private static int DetectOle(byte[] b)
        {
            if (ContainsUtf16(b, "__substg1.0_"))
                return FileTypeTable.OutlookMessage;
            if (ContainsUtf16(b, "WordDocument"))
                return FileTypeTable.WordOle;
            if (ContainsUtf16(b, "Workbook") || ContainsUtf16(b, "Book"))
                return FileTypeTable.ExcelOle;
            if (ContainsUtf16(b, "PowerPoint Document"))
                return FileTypeTable.PowerPointOle;
            // A password-protected Open XML package: the encrypted zip beside its key data.
            if (ContainsUtf16(b, "EncryptedPackage") && ContainsUtf16(b, "EncryptionInfo"))
                return FileTypeTable.EncryptedStorage;
            return FileTypeTable.CompoundDocument;
        }

        /// <summary>
        /// The PST/OST header: client magic "SM" (PST) or "SO" (OST) at 8, format version at 10
        /// (14/15 ANSI, 23 Unicode, 36 Unicode with 4K pages).
        /// </summary>
        private static int DetectOutlookStore(byte[] b)
        {
            bool ost = b[8] == (byte)'S' && b[9] == (byte)'O';
            int version = BitConverter.ToUInt16(b, 10);
            if (ost)
                return version >= 36 ? FileTypeTable.Ost2013 : version >= 23 ? FileTypeTable.Ost2003 : FileTypeTable.OstAnsi;
            return version >= 23 ? FileTypeTable.PstUnicode : FileTypeTable.PstAnsi;
        }

        private static (int, AccuracyLevels) DetectText(byte[] b)
        {
            var text = Encoding.GetEncoding(28591).GetString(b, 0, Math.Min(b.Length, 64 * 1024));
            var trimmed = text.TrimStart('\uFEFF', '\u00EF', '\u00BB', '\u00BF', ' ', '\t', '\r', '\n');

            if (trimmed.StartsWith("BEGIN:VCALENDAR", StringComparison.OrdinalIgnoreCase))
                return (FileTypeTable.CalendarFile, AccuracyLevels.Extremly);
            if (trimmed.StartsWith("From ", StringComparison.Ordinal) && HasMessageHeaders(trimmed.Substring(trimmed.IndexOf('\n') + 1)))
                return (FileTypeTable.BerkeleyMailbox, AccuracyLevels.Highest);
            if (HasMessageHeaders(trimmed))
            {
                bool mime = HeaderBlock(trimmed).Any(h => h.StartsWith("MIME-Version:", StringComparison.OrdinalIgnoreCase));
                return (mime ? FileTypeTable.InternetMessageMime : FileTypeTable.InternetMessage, AccuracyLevels.Good);
            }
            if (trimmed.StartsWith("<?xml", StringComparison.OrdinalIgnoreCase))
                return (FileTypeTable.XmlDocument, AccuracyLevels.Highest);
            if (trimmed.StartsWith("<!DOCTYPE html", StringComparison.OrdinalIgnoreCase) || trimmed.StartsWith("<html", StringComparison.OrdinalIgnoreCase))
                return (FileTypeTable.HtmlDocument, AccuracyLevels.Highest);
            return (FileTypeTable.TextFile, AccuracyLevels.Good);
        }

        /// <summary>An RFC 822 header block: at least two of the usual message headers before the first blank line.</summary>
        private static bool HasMessageHeaders(string text)
        {
            string[] known = { "From:", "To:", "Subject:", "Date:", "Received:", "Return-Path:", "Message-ID:", "MIME-Version:", "Cc:" };
            var lines = HeaderBlock(text).ToList();
            if (lines.Count == 0 || !lines.All(l => l.IndexOf(':') > 0 || l.StartsWith(" ") || l.StartsWith("\t")))
                return false;
            return lines.Count(l => known.Any(k => l.StartsWith(k, StringComparison.OrdinalIgnoreCase))) >= 2;
        }

        private static System.Collections.Generic.IEnumerable<string> HeaderBlock(string text)
        {
            foreach (var line in text.Split('\n'))
            {
                var l = line.TrimEnd('\r');
                if (l.Length == 0)
                    yield break;
                yield return l;
            }
        }

        private static bool LooksLikeText(byte[] b)
        {
            int count = Math.Min(b.Length, 64 * 1024), control = 0;
            for (int i = 0; i < count; i++)
            {
                byte c = b[i];
                if (c == 0)
                    return false;
                if (c < 0x20 && c != '\t' && c != '\n' && c != '\r' && c != '\f' && c != 0x1B)
                    control++;
            }
            return control * 100 < count;
        }

        private static bool IsPartitionTable(byte[] b)
        {
            for (int i = 0; i < 4; i++)
            {
                byte status = b[446 + i * 16];
                if (status != 0x00 && status != 0x80)
                    return false;
            }
            return b.Skip(446).Take(64).Any(x => x != 0);
        }

        private static bool ContainsUtf16(byte[] b, string name)
        {
            var pattern = Encoding.Unicode.GetBytes(name);
            for (int i = 0; i + pattern.Length <= b.Length; i++)
            {
                if (b[i] == pattern[0] && StartsWith(b, i, pattern))
                    return true;
            }
            return false;
        }

        private static bool StartsWith(byte[] b, int offset, params byte[] pattern)
        {
            if (b.Length < offset + pattern.Length)
                return false;
            for (int i = 0; i < pattern.Length; i++)
            {
                if (b[offset + i] != pattern[i])
                    return false;
            }
            return true;
        }

        private static string StripLongPathPrefix(string path)
        {
            if (path.StartsWith(@"\\?\UNC\", StringComparison.Ordinal))
                return @"\\" + path.Substring(8);
            if (path.StartsWith(@"\\?\", StringComparison.Ordinal))
                return path.Substring(4);
            return path;
        }
    }
}
