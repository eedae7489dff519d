/*
 * Classifies files by category. A static constructor lists every FileCategory and OfficeCategory
 * value except Unknown and fills the extension tables. MapExtension and MapOfficeExtension search
 * those tables after GetCompoundExtension pulls a one- or two-part extension such as .tar.gz from
 * a file name. The Is* predicates and the public arrays give fixed groupings of FileCategory
 * values, and a few predicates test raw integer file type codes against WellKnownFileType
 * constants. The tables are built once, when the class is first used. An extension listed under
 * two categories maps to whichever comes first in enum value order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.FileIdentification
{
    public static class FileCategoryExtensions
    {
        #region Constructor

        /// <summary>
        /// Runs once, on first use of the class, after the initializers of the category arrays
        /// below. It leaves both lists holding their enum's values minus Unknown and fills the
        /// three tables that the Map methods and ArchiveFileExtensions read.
        /// </summary>
        static FileCategoryExtensions()
        {
            // Static constructor has get accessors that initialize things, so need to order things awkwardly for maintenance, grr...

            _fileCatList = new List<FileCategory>();
            // Enum.GetValues returns values sorted by numeric value, so this list sets the order
            // MapExtension searches in; Unknown is left out and so can never be returned by a
            // match.
            foreach (var cat in Enum.GetValues(typeof (FileCategory)))
            {
                if ((FileCategory) cat != FileCategory.Unknown)
                    _fileCatList.Add((FileCategory) cat);
            }

            // OfficeCategory.None stays in this list, but its extension set is left empty, so it
            // never matches and is only returned as the fallback.
            _officeCatList = new List<OfficeCategory>();
            foreach (var cat in Enum.GetValues(typeof (OfficeCategory)))
            {
                if ((OfficeCategory) cat != OfficeCategory.Unknown)
                    _officeCatList.Add((OfficeCategory) cat);
            }

            // BuildAllMappings must come last here because BuildArchiveExtensionMappings reads
            // FileExtensionMappings, which it assigns first.
            BuildAllMappings();
        }

        #endregion

        #region Members

        /// <summary>
        /// Holds the same eleven categories that IsArchive tests, but as a separate copy, so a new
        /// archive category has to be added to both.
        /// </summary>
        public static FileCategory[] ArchiveCategories { get; } = { FileCategory.Bz2, FileCategory.Gz, FileCategory.Pk, FileCategory.Rar, FileCategory.Tar, FileCategory.TarBz2, FileCategory.TarGz, FileCategory.TarZ, FileCategory.Z, FileCategory.SevenZip, FileCategory.PdfPortfolio };

        public static FileCategory[] CompoundDocumentCategories { get; } = { FileCategory.OfficeBin, FileCategory.OfficeXml, FileCategory.Pdf, FileCategory.Rtf };

        public static FileCategory[] ForensicImageCategories { get; } = { FileCategory.EncaseImage, FileCategory.RawForensicImage };

        public static FileCategory[] ForensicImageSegmentCategories { get; } = { FileCategory.ForensicImageSegmentFile };
        
        public static FileCategory[] LooseEmailCategories { get; } = { FileCategory.MailFileMime, FileCategory.MailFileMsg, FileCategory.Ics };

        public static FileCategory[] MailStoreCategories { get; } = { FileCategory.OutlookStore, FileCategory.LotusNotesStore, FileCategory.Mbox, FileCategory.Dbx };

        public static FileCategory[] ImageCategories { get; } = { FileCategory.Exif, FileCategory.Img };

        public static FileCategory[] UfdrCategories { get; } = { FileCategory.Ufdr };
        #endregion

        #region Public Methods

        /// <summary>
        /// Maps a mail store category to the category of the items inside it. OutlookStore gives
        /// OutlookItem, LotusNotesStore gives LotusNotesItem, and the MIME stores Dbx and Mbox both
        /// give StoreBasedMime. Any category that is not one of these four stores gives None.
        /// </summary>
        public static FileCategory InferEmailCat(this FileCategory originator)
        {
            if (!originator.IsMailStore())
            {
                return FileCategory.None;
            }
            switch (originator)
            {
                case FileCategory.OutlookStore:
                    return FileCategory.OutlookItem;
                case FileCategory.LotusNotesStore:
                    return FileCategory.LotusNotesItem;
                case FileCategory.Dbx:
                case FileCategory.Mbox:
                    return FileCategory.StoreBasedMime;
                default:
                    return FileCategory.None;
            }
        }

        public static bool IsArchive(this FileCategory cat)
        {
            return (cat == FileCategory.Bz2 || cat == FileCategory.Gz
                      || cat == FileCategory.Pk || cat == FileCategory.Rar
                      || cat == FileCategory.Tar || cat == FileCategory.TarBz2
                      || cat == FileCategory.TarGz || cat == FileCategory.TarZ
                      || cat == FileCategory.Z || cat == FileCategory.SevenZip 
                      || cat == FileCategory.PdfPortfolio);
        }

        public static bool IsArchiveOrForensicImage(this FileCategory cat)
        {
            return IsArchive(cat) || IsForensicImage(cat);
        }

        public static bool IsCompoundDocumentContainer(this FileCategory cat)
        {
            switch (cat)
            {
                case FileCategory.OfficeBin:
                case FileCategory.OfficeXml:
                case FileCategory.Pdf:
                case FileCategory.Rtf:
                    return true;
 
                default:
                    return false;
            }
        }

        /// <summary>
        /// Covers only the three tar-plus-compression categories; plain Tar returns false.
        /// </summary>
        public static bool IsCompressedTarCat(this FileCategory cat)
        {
            return (cat == FileCategory.TarZ || cat == FileCategory.TarGz
                        || cat == FileCategory.TarBz2);
         }

        /// <summary>
        /// True for single mail files and for items taken from a store, but false for the store
        /// categories themselves, such as OutlookStore or Mbox.
        /// </summary>
        public static bool IsEmail(this FileCategory cat)
        {
            return IsLooseEmail(cat) || IsStoreBasedEmail(cat);
        }

        public static bool IsForensicImage(this FileCategory cat)
        {
            return (cat == FileCategory.EncaseImage || cat == FileCategory.RawForensicImage);
        }

        public static bool IsForensicImageSegmentFile(this FileCategory cat)
        {
            return (cat == FileCategory.ForensicImageSegmentFile);
        }

        public static bool IsImage(this FileCategory cat)
        {
            return (cat == FileCategory.Exif || cat == FileCategory.Img);
        }

        public static bool IsLooseEmail(this FileCategory cat)
        {
            return (cat == FileCategory.MailFileMime || cat == FileCategory.MailFileMsg || cat == FileCategory.Ics);
        }

        public static bool IsMailStore(this FileCategory cat)
        {
            return (cat == FileCategory.OutlookStore || cat == FileCategory.LotusNotesStore || cat == FileCategory.Dbx || cat == FileCategory.Mbox);
        }

        /// <summary>
        /// Dbx and Mbox hold MIME messages, which is why InferEmailCat maps both to StoreBasedMime.
        /// This predicate and the next split IsMailStore's four categories with no overlap.
        /// </summary>
        public static bool IsMimeMailStore(this FileCategory cat)
        {
            return (cat == FileCategory.Dbx || cat == FileCategory.Mbox);
        }

        public static bool IsNonMimeMailStore(this FileCategory cat)
        {
            return (cat == FileCategory.OutlookStore || cat == FileCategory.LotusNotesStore);
        }

        public static bool IsNotesStore(this FileCategory cat)
        {
            return (cat == FileCategory.LotusNotesStore);
        }

        public static bool IsOutlookStore(this FileCategory cat)
        {
            return (cat == FileCategory.OutlookStore);
        }

        /// <summary>
        /// Tests a numeric file type code, not a FileCategory. Only the 2013 OST code matches here,
        /// while IsOst also accepts the two earlier OST codes.
        /// </summary>
        public static bool IsOst2013(this int fileType)
        {
            return (fileType == WellKnownFileType.MsOutlookOst2013);
        }

        public static bool IsOst(this int fileType)
        {
            return (fileType == WellKnownFileType.MsOutlookOst972002
                        || fileType == WellKnownFileType.MsOutlookOst20032010
                        || fileType == WellKnownFileType.MsOutlookOst2013);
        }

        public static bool IsPst(this int fileType)
        {
            return (fileType == WellKnownFileType.MsOutlookPst972002
                        || fileType == WellKnownFileType.MsOutlookPst20032007);
        }

        public static bool IsUfdr(this FileCategory cat)
        {
            return (cat == FileCategory.Ufdr);
        }

        public static bool IsCommunication(this FileCategory cat)
        {
            return (cat == FileCategory.Communication);
        }

        /// <summary>
        /// Compares the integer type code with each listed Word format constant; any code not
        /// listed returns false. IsExcel and IsPowerPoint below work the same way.
        /// </summary>
        public static bool IsWord(this int fileType)
        {
            return (fileType == WellKnownFileType.MsWord20072010MacrosTemplate ||
                        fileType == WellKnownFileType.MsWord20072010OpenXml ||
                        fileType == WellKnownFileType.MsWord20072010Template ||
                        fileType == WellKnownFileType.MsWord20072010WithMacros ||
                        fileType == WellKnownFileType.MsWord972003Ole ||
                        fileType == WellKnownFileType.MsWordForDos ||
                        fileType == WellKnownFileType.MsWordForMac ||
                        fileType == WellKnownFileType.MsWordForMacMacBinary ||
                        fileType == WellKnownFileType.MsWordForOs2 ||
                        fileType == WellKnownFileType.MsWordPreOle ||
                        fileType == WellKnownFileType.MsWordXml);
        }

        public static bool IsExcel(this int fileType)
        {
            return (fileType == WellKnownFileType.MsExcel20072010MacrosTemplate || 
                    fileType == WellKnownFileType.MsExcel20072010OpenXml || 
                    fileType == WellKnownFileType.MsExcel20072010Template || 
                    fileType == WellKnownFileType.MsExcel20072010WithMacros || 
                    fileType == WellKnownFileType.MsExcelMacBinary || 
                    fileType == WellKnownFileType.MsExcelOle || 
                    fileType == WellKnownFileType.MsExcelOpenXmlBinary || 
                    fileType == WellKnownFileType.MsExcelXml);
        }

        public static bool IsPowerPoint(this int fileType)
        {
            return (fileType == WellKnownFileType.MsPowerPointSlidesOle || 
                    fileType == WellKnownFileType.MsPowerPointSlidesXml || 
                    fileType == WellKnownFileType.MsPowerPoint20072010OpenXml || 
                    fileType == WellKnownFileType.MsPowerPoint20072010Slides || 
                    fileType == WellKnownFileType.MsPowerPoint20072010SlidesMacros || 
                    fileType == WellKnownFileType.MsPowerPoint20072010Template || 
                    fileType == WellKnownFileType.MsPowerPoint20072010WithMacros || 
                    fileType == WellKnownFileType.MsPowerPointSlidesMacBinary);
        }

        /// <summary>
        /// These are the item-level categories that InferEmailCat produces; together with
        /// IsLooseEmail they make up IsEmail.
        /// </summary>
        public static bool IsStoreBasedEmail(this FileCategory cat)
        {
            switch (cat)
            {
                case FileCategory.OutlookItem:
                case FileCategory.LotusNotesItem:
                case FileCategory.StoreBasedMime:
                    return true;

                default:
                    return false;
            }
        }

        #endregion

        #region Private Methods

        #region Mapping Logic
        /// <summary>
        /// Every enum value, Unknown included, first gets an empty set, so the indexer in
        /// MapExtension never misses a key. The assignments below then replace the sets of the
        /// listed categories. Any category not listed keeps an empty set and can never be matched
        /// by extension.
        /// </summary>
        private static Dictionary<FileCategory, HashSet<string>> BuildDefaultExtensionMappings()
        {
            var mappings = new Dictionary<FileCategory, HashSet<string>>();
            foreach (FileCategory cat in Enum.GetValues(typeof(FileCategory)))
            {
                mappings.Add(cat, new HashSet<string>());
            }

            // Provide sensible extensions for known majors
            mappings[FileCategory.OfficeBin] = new HashSet<string> { ".doc", ".dot", ".xls", ".xlm", ".xlt", ".xlb", ".xla", ".ppt", ".pps", ".ppa", ".pot", ".mpp", ".mpx", ".one", ".vsd", ".vss", ".pub" };
            mappings[FileCategory.OfficeXml] = new HashSet<string> { ".docx", ".docm", ".dotx", ".dotm", ".xlsx", ".xlsm", ".xltm", ".xlsb", ".xlam", ".xltx", ".pptx", ".pptm", ".potx", ".potm", ".ppam", ".ppsm", ".ppsx", ".sldx", ".sldm", ".vsdx" };
            mappings[FileCategory.Odf] = new HashSet<string> { ".odc", ".otc", ".odf", ".odg", ".otg", ".odi", ".oti", ".odp", ".ods", ".ots", ".odt", ".otm", ".ott", ".oth" };

            mappings[FileCategory.Pdf] = new HashSet<string> { ".pdf" };
            mappings[FileCategory.MailFileMsg] = new HashSet<string> { ".oft", ".msg" };
            mappings[FileCategory.MailFileMime] = new HashSet<string> { ".eml", ".emlx" };
            mappings[FileCategory.OutlookStore] = new HashSet<string> { ".pst", ".ost" };
            mappings[FileCategory.LotusNotesStore] = new HashSet<string> { ".nsf" };

            mappings[FileCategory.Pk] = new HashSet<string> { ".zip", ".jar", ".zipx" };
            mappings[FileCategory.Tar] = new HashSet<string> { ".tar" };
            mappings[FileCategory.Rar] = new HashSet<string> { ".rar" };
            mappings[FileCategory.TarGz] = new HashSet<string> { ".tgz", ".tar.gz", ".gtar", ".taz" };
            mappings[FileCategory.TarBz2] = new HashSet<string> { ".tbz", ".tar.bz", ".tar.bz2", ".tbz2", ".tbv2" };
            mappings[FileCategory.TarZ] = new HashSet<string> { ".tar.z", ".tz", ".tarz" };
            mappings[FileCategory.Gz] = new HashSet<string> { ".gz", ".gzip" };
            mappings[FileCategory.Bz2] = new HashSet<string> { ".bz", ".bz2", ".bzip", ".bzip2" };
            mappings[FileCategory.Z] = new HashSet<string> { ".z" };

            mappings[FileCategory.Mbox] = new HashSet<string> { ".mbx", ".mbox" };
            mappings[FileCategory.Dbx] = new HashSet<string> { ".dbx" };
            mappings[FileCategory.SevenZip] = new HashSet<string> { ".7zip", ".7z", ".lzma", ".cab", ".lz" };

            // Entries may be mixed case, as with .E01, but MapExtension compares
            // case-insensitively, so .e01 matches as well.
            mappings[FileCategory.EncaseImage] = new HashSet<string> { ".E01", ".L01", ".ex01" };
            mappings[FileCategory.RawForensicImage] = new HashSet<string> { ".dd", ".001" };
            mappings[FileCategory.ForensicImageSegmentFile] = new HashSet<string>();
            // Adds .002 through .999, zero-padded by the 000 format. .001 stays with
            // RawForensicImage, so the first piece of a split raw image maps there and the later
            // pieces map here.
            for (int i = 2; i < 1000; i++)
            {
                mappings[FileCategory.ForensicImageSegmentFile].Add("." + i.ToString("000"));
            }
            // Adds .e02 to .e99 and .l02 to .l99; the first pieces, .E01 and .L01, belong to
            // EncaseImage.
            for (int i = 2; i < 100; i++)
            {
                mappings[FileCategory.ForensicImageSegmentFile].Add(".e" + i.ToString("00"));
                mappings[FileCategory.ForensicImageSegmentFile].Add(".l" + i.ToString("00"));
            }

            // Continues the segment names past two digits with three letters: every name from .eaa
            // up to, but not including, .faa (26 × 26 = 676 names), then the same range from .laa
            // to .maa.
            GetEncaseSegmentExtensions("eaa", "faa", mappings[FileCategory.ForensicImageSegmentFile]);
            GetEncaseSegmentExtensions("laa", "maa", mappings[FileCategory.ForensicImageSegmentFile]);
            
            // .ex02 to .ex99 go into both EncaseImage and ForensicImageSegmentFile, so
            // MapExtension returns whichever of the two has the lower enum value.
            for (int i = 2; i < 100; i++)
            {
                mappings[FileCategory.EncaseImage].Add(".ex" + i.ToString("00"));
                mappings[FileCategory.ForensicImageSegmentFile].Add(".ex" + i.ToString("00"));
            }

            // PdfPortfolio shares .pdf with Pdf, so MapExtension resolves .pdf to whichever of the
            // two comes first in enum value order.
            mappings[FileCategory.PdfPortfolio] = new HashSet<string> { ".pdf" };

            mappings[FileCategory.Rtf] = new HashSet<string>() { ".rtf" };

            mappings[FileCategory.Ics] = new HashSet<string>() { ".ics", ".vcs" };

            mappings[FileCategory.Ufdr] = new HashSet<string> { ".ufdr" };

            return mappings;
        }

        /// <summary>
        /// Uses the same shape as the FileCategory table: an empty set for each OfficeCategory,
        /// then sets for seven applications. Access's .mdb is not in the OfficeBin set, and
        /// OfficeBin's .one has no Office category here, so the two tables disagree on those
        /// extensions.
        /// </summary>
        private static Dictionary<OfficeCategory, HashSet<string>> BuildDefaultOfficeExtensionMappings()
        {
            var mappings = new Dictionary<OfficeCategory, HashSet<string>>();
            foreach (OfficeCategory cat in Enum.GetValues(typeof(OfficeCategory)))
            {
                mappings.Add(cat, new HashSet<string>());
            }

            mappings[OfficeCategory.Word] = new HashSet<string> { ".doc", ".dot", ".docx", ".docm", ".dotx", ".dotm" };
            mappings[OfficeCategory.Excel] = new HashSet<string> { ".xls", ".xlm", ".xlt", ".xlb", ".xla", ".xlsx", ".xlsm", ".xltm", ".xlsb", ".xlam", ".xltx" };
            mappings[OfficeCategory.PowerPoint] = new HashSet<string> { ".ppt", ".pps", ".ppa", ".pot", ".pptx", ".pptm", ".potx", ".potm", ".ppam", ".ppsx", ".ppsm", ".sldx", ".sldm" };
            mappings[OfficeCategory.Project] = new HashSet<string> { ".mpp", ".mpx" };
            mappings[OfficeCategory.Publisher] = new HashSet<string> { ".pub" };
            mappings[OfficeCategory.Visio] = new HashSet<string> { ".vsd", ".vss", ".vsdx" };
            mappings[OfficeCategory.Access] = new HashSet<string> { ".mdb" };

            return mappings;
        }

        /// <summary>
        /// Adds to hashSet every three-letter extension from segmentStart up to, but not including,
        /// segmentEnd, counting like an odometer over a to z. Incrementing z gives '{', the next
        /// ASCII character, which triggers a reset to a and a carry into the middle letter, and
        /// that letter carries into the first the same way. For example, eaz becomes eba, and ezz
        /// becomes faa, which stops the loop. Both strings need three lowercase letters, and
        /// segmentEnd must be reachable this way for the loop to end.
        /// </summary>
        private static void GetEncaseSegmentExtensions(string segmentStart, string segmentEnd, HashSet<string> hashSet)
        {
            var chars = segmentStart.ToCharArray();
            while (new string(chars) != segmentEnd)
            {
                hashSet.Add("." + new string(chars));
                chars[2]++;
                if (chars[2] == '{')
                {
                    chars[2] = 'a';
                    chars[1]++;
                    if (chars[1] == '{')
                    {
                        chars[1] = 'a';
                        chars[0]++;
                    }
                }
            }

        }

        /// <summary>
        /// Builds the union of the extension sets of ten archive categories, all except
        /// PdfPortfolio, so .pdf is not included. The HashSet uses the default, case-sensitive
        /// string comparer, unlike the case-insensitive lookups in MapExtension.
        /// FileExtensionMappings must already be built.
        /// </summary>
        private static HashSet<string> BuildArchiveExtensionMappings()
        {
            var arch = new HashSet<string>();
            arch.UnionWith(FileExtensionMappings[FileCategory.Pk]);
            arch.UnionWith(FileExtensionMappings[FileCategory.SevenZip]);
            arch.UnionWith(FileExtensionMappings[FileCategory.Rar]);
            arch.UnionWith(FileExtensionMappings[FileCategory.Tar]);
            arch.UnionWith(FileExtensionMappings[FileCategory.TarGz]);
            arch.UnionWith(FileExtensionMappings[FileCategory.TarBz2]);
            arch.UnionWith(FileExtensionMappings[FileCategory.TarZ]);
            arch.UnionWith(FileExtensionMappings[FileCategory.Gz]);
            arch.UnionWith(FileExtensionMappings[FileCategory.Bz2]);
            arch.UnionWith(FileExtensionMappings[FileCategory.Z]);
            return arch;
        }

        public static HashSet<string> ArchiveFileExtensions { get; set; }

        private static void BuildAllMappings()
        {
            FileExtensionMappings = BuildDefaultExtensionMappings();
            ArchiveFileExtensions = BuildArchiveExtensionMappings();
            FileExtensionOfficeMappings = BuildDefaultOfficeExtensionMappings();
        }

        private static Dictionary<FileCategory, HashSet<string>> FileExtensionMappings { get; set; }

        private static Dictionary<OfficeCategory, HashSet<string>> FileExtensionOfficeMappings { get; set; }

        private static readonly List<FileCategory> _fileCatList;
        private static readonly List<OfficeCategory> _officeCatList;


        /// <summary>
        /// Gets the extension from GetCompoundExtension with .tar as the allowed first part, so
        /// report.tar.gz gives .tar.gz and maps to TarGz, while report.gz gives .gz and maps to Gz.
        /// Categories are scanned in enum value order and the first set holding the extension wins.
        /// With no match, FirstOrDefault returns default(FileCategory), the enum's zero value. The
        /// Contains overload that takes a comparer walks each set item by item rather than hashing.
        /// </summary>
        public static FileCategory MapExtension(string fileTitle)
        {
            var extension = GetCompoundExtension(fileTitle, ".tar");

            return _fileCatList.FirstOrDefault(cat => FileExtensionMappings[cat].Contains(extension, StringComparer.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Uses the same extension rule and scan order as MapExtension, but over the Office table,
        /// and returns OfficeCategory.None explicitly when nothing matches.
        /// </summary>
        public static OfficeCategory MapOfficeExtension(string fileTitle)
        {
            var extension = GetCompoundExtension(fileTitle, ".tar");
            foreach (var oc in _officeCatList)
            {
                if (FileExtensionOfficeMappings[oc].Contains(extension, StringComparer.InvariantCultureIgnoreCase))
                {
                    return oc;
                }
            }
            return OfficeCategory.None;
        }

        /// <summary>
        /// Returns a two-part extension when the part before the last extension is startsWith;
        /// otherwise it returns the single extension from GetFileExtensionSafe. A null fileTitle
        /// throws at the first Contains call.
        /// </summary>
        public static string GetCompoundExtension(string fileTitle, string startsWith)
        {
            // A title that holds a backslash is first reduced with GetFileNameSafe, so dots in
            // folder names are not counted below.
            if (fileTitle.Contains(@"\"))
            {
                fileTitle = fileTitle.GetFileNameSafe();
            }

            var lastDotIndex = fileTitle.LastIndexOf('.');
            // A dot at index 0, as in .tar, or no dot at all skips the compound check.
            if (lastDotIndex > 0)
            {
                var previousDotIndex = fileTitle.LastIndexOf('.', lastDotIndex - 1);
                if (previousDotIndex == -1)
                {
                    return fileTitle.GetFileExtensionSafe();
                }
                else
                {
                    var potential = fileTitle.Substring(previousDotIndex).ToLower();
                    // The length test keeps the part between the two dots no longer than
                    // startsWith. For a.tar.gz, lastDotIndex is 5 and previousDotIndex is 1; 4 >=
                    // 4 holds, so .tar.gz is returned. For a.target.gz the gap is 7, so only the
                    // single extension comes back. The compound result is lowercased, while the
                    // single extension is returned as GetFileExtensionSafe gives it.
                    if (potential.StartsWith(startsWith, StringComparison.CurrentCultureIgnoreCase) && startsWith.Length >= lastDotIndex - previousDotIndex)
                    {
                        return potential;
                    }
                    else
                    {
                        return fileTitle.GetFileExtensionSafe();
                    }
                }
            }

            return fileTitle.GetFileExtensionSafe();
        }

        #endregion

        #endregion
    }
}
