/*
 * Provides shared helpers for expanders that pull embedded objects out of compound documents. They
 * pick an embedding method and a default file title from an OLE ProgId and the names of a
 * storage's entries, rename generic titles by file-type identification, unhide Excel workbooks,
 * and decrypt a parent before extraction. DetectEmbeddingMethod lowercases the ProgId, reading it
 * from the entries when none is given, and uses only the storage layout when no ProgId can be
 * found. GetDefaultFileTitle tries the ProgId, then the embedding method, then a caller default.
 * Office titles are refined by flags parsed from the ProgId, where a trailing version of 12 or
 * more marks an OpenXml format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Chilkat;
using VELMELIA.GenUtils.Windows;
using Independentsoft.IO.StructuredStorage;
using IXVARO.Dps.FormatHelpers;

namespace IXVARO.Dps.Compound
{
    /// <summary>
    /// Serves as the base for the various compound file expanders,
    /// i.e. Microsoft OpenXML, Outlook PST, etc.
    /// </summary>
    public abstract class CompoundExpanderBase : Archive.ArchiveExpanderBase
    {
        #region Private Members

        private const string excel07ProgIdString = "excelml";
        private const string word07ProgIdString = "msword";

        /// <summary>
        /// ProgId fragments matched by substring against an already lowercased ProgId. For example
        /// "excel.sheet.8" matches through "excel.", and a Mac-style "microsoft excel" matches on
        /// its own.
        /// </summary>
        private readonly static IEnumerable<string> excelSearchProgIds = new[] { "excel.", excel07ProgIdString, "microsoft excel" };
        private readonly static IEnumerable<string> wordSearchProgIds = new[] { "word.", word07ProgIdString };
        private readonly static IEnumerable<string> powerPointSearchProgIds = new[] { "powerpoint.", "mspresentation", "microsoft powerpoint" };
        /// <summary>
        /// The same value also sits in powerPointSearchProgIds; GetPowerPointDefaultFileName uses
        /// it to choose the OpenXml titles even when the ProgId has no trailing version of 12 or
        /// more.
        /// </summary>
        private const string powerpoint07ProgId = "mspresentation";
        private const string powerpointMacProgId = "microsoft powerpoint";
        private const string excelMacProgId = "microsoft excel";

        /// <summary>
        /// Maps a file-type id to its known extensions. GetFileExtensionFromFileIdentification
        /// fills it on first use and reuses it for later calls on the same instance.
        /// </summary>
        private Dictionary<int, string[]> ExtensionsByFileType;

        /// <summary>
        /// Traits read from an Office ProgId by GetOfficeProgIdAttributes. They combine, so a
        /// ProgId containing both "template" and "macro" carries Template | Macro.
        /// </summary>
        [Flags]
        private enum OfficeProgIdAttributes
        {
            None = 0,
            OpenXml = 0x1,
            Template = 0x2,
            Macro = 0x4,
            Binary = 0x10
        }
        #endregion

        #region Protected Schmenders
        protected const string ExpandErrorMessage = "Unable to expand one or more documents from the parent document.";

        //the Biff & OpenXml expanders can extract the hidden image page natives
        internal static void UnHideExcelWorkbookIfRequired(string fileName, bool openXmlOnly = false)
        {
            string extension = fileName.GetFileExtensionSafe(5);

            // The comparison ignores case. Only names whose extension starts with ".xls" are
            // candidates, so ".xlt" or ".xlm" never reach the unhide step.
            if (extension.StartsWith(".xls", StringComparison.OrdinalIgnoreCase))
            {
                // With openXmlOnly set, only extensions longer than ".xls" pass. For example
                // ".xlsx" has length 5 and is unhidden, while ".xls" has length 4 and returns
                // untouched.
                if (openXmlOnly && (extension.Length <= 4))
                    return; //it's xls, xlt, or xlm below open style, we don't want to mess with it.

                FormatHelpers.ExcelHelper.TryUnhideWorkbook(fileName);
            }
        }

        /// <summary>
        /// Decrypts only when the current navigator point is not yet decrypted and carries a
        /// password. On success, when decryption produced a temp file rather than a buffer, the
        /// caller's file name is redirected to that file through the ref parameter, so the
        /// extraction that follows reads the decrypted content.
        /// </summary>
        protected void DecryptFileForExtractionIfEncrypted(ref string parentFileName, ref byte[] parentBuffer, UriNavigator navigator)
        {
            if (!navigator.CurrentPoint.IsDecrypted && !string.IsNullOrEmpty(navigator.CurrentPoint.Password))
            {
                var parentDoc = new DpsDocument(parentFileName);
                parentDoc.Size = FileExtensions.GetFileSize(parentFileName, parentBuffer);

                //try to decrypt exact password specified
                DecryptionProvider.Passwords = new[] { navigator.CurrentPoint.Password };
                if (Decrypt(parentDoc, ref parentBuffer, false))
                {
                    // A null buffer after decryption means the output went to the document's temp
                    // file. When a buffer is returned, parentBuffer, passed by ref to Decrypt, is
                    // what the caller keeps.
                    if (parentDoc.IsDecrypted && (parentBuffer == null) && File.Exists(parentDoc.TempFile))
                    {
                        parentFileName = parentDoc.TempFile;
                    }
                }
            }
        }

        /// <summary>
        /// Renames only the generic titles that the default-title helpers produce. The base name is
        /// kept and the extension comes from file identification: "Package.bin" whose type lists
        /// "pdf" first becomes "Package.pdf". An empty or whitespace extension leaves the title as
        /// it was.
        /// </summary>
        protected void ImproveFileTitleIfPossible(DpsDocument doc, byte[] buffer)
        {
            if (doc.FileTitle.Equals("Contents.bin", StringComparison.OrdinalIgnoreCase) ||
                doc.FileTitle.Equals("Package.bin", StringComparison.OrdinalIgnoreCase) ||
                doc.FileTitle.Equals("Outlook.FileAttach.bin", StringComparison.OrdinalIgnoreCase) ||
                doc.FileTitle.Equals("EmbeddedFile.bin"))
            {
                var fileExt = GetFileExtensionFromFileIdentification(doc, buffer);
                if (!string.IsNullOrWhiteSpace(fileExt))
                {
                    doc.FileTitle = string.Format("{0}.{1}", doc.FileTitle.StripExtension(), fileExt.ToLower());
                }
            }
        }

        /// <summary>
        /// Identifies the document only while its type is still Unknown. It then returns the first
        /// extension listed for that type that is neither null nor the "*" wildcard. It returns ""
        /// when the type has no entry in the table or no usable extension.
        /// </summary>
        protected string GetFileExtensionFromFileIdentification(DpsDocument doc, byte[] buffer)
        {
            if (doc.FileType == FileIdentification.WellKnownFileType.Unknown)
            {
                IdentifyFiletype(doc, buffer);
            }

            // The provider is asked for the full extension table once per instance; later calls
            // reuse the cached dictionary.
            if (ExtensionsByFileType == null)
            {
                var provider = FileIdentification.FileIdentificationFactory.CreateFileIdentificationProvider();
                ExtensionsByFileType = provider.GetAllExtensions();
            }

            if (ExtensionsByFileType.ContainsKey(doc.FileType))
            {
                var extensions = ExtensionsByFileType[doc.FileType].Where(x => x != null && x != "*");
                if (extensions.Any())
                {
                    return extensions.First();
                }
            }

            return "";
        }

        /// <summary>
        /// Tries three sources in turn and treats null, empty or whitespace as no answer. The
        /// ProgId comes first, called with a "" default so an unmatched ProgId yields nothing; then
        /// the embedding method; then defaultValue. For example an unknown ProgId with method
        /// Acrobat gives "Acrobat Document.pdf", and an unknown ProgId with method Package falls to
        /// "EmbeddedFile.bin".
        /// </summary>
        internal static string GetDefaultFileTitle(string progId, EmbeddingMethods method, string defaultValue = "EmbeddedFile.bin")
        {
            var fileTitle = GetDefaultFileTitleFromProgId(progId, "");
            if (string.IsNullOrWhiteSpace(fileTitle))
            {
                fileTitle = GetDefaultFileTitleFromEmbeddingMethod(method, "");
            }
            if (string.IsNullOrWhiteSpace(fileTitle))
            {
                fileTitle = defaultValue;
            }
            return fileTitle;
        }

        /// <summary>
        /// The checks run in order and the first substring match wins. Excel, Word and PowerPoint
        /// are tested before the broad "package" and "contentsstream" fragments, so "package"
        /// yields "Package.bin" only when no earlier fragment matched. A null ProgId is treated as
        /// empty and returns defaultValue.
        /// </summary>
        internal static string GetDefaultFileTitleFromProgId(string progId, string defaultValue = "EmbeddedFile.bin")
        {
            progId = (progId ?? "").ToLower();

            if (excelSearchProgIds.Any(search => progId.Contains(search)))
            {
                return GetExcelDefaultFileName(progId);
            }

            if (wordSearchProgIds.Any(search => progId.Contains(search)))
            {
                return GetWordDefaultFileName(progId);
            }

            if (powerPointSearchProgIds.Any(search => progId.Contains(search)))
            {
                return GetPowerPointDefaultFileName(progId);
            }

            if (progId.Contains("acro"))
            {
                //Acrobat Document
                return "Acrobat Document.pdf";
            }

            if (progId.Contains("snapsho"))
            {
                //Snapshot
                return "Snapshot File.snp";
            }

            if (progId.Contains("msproj"))
            {
                //Microsoft Project File
                return "MsProject File.mpp";
            }

            if (progId.Contains("mspub"))
            {
                //Microsoft Publisher File
                return "MsPublisher File.pub";
            }

            if (progId.Contains("visio"))
            {
                //Visio Document
                return "Visio Document.vsd";
            }

            if (progId.Contains("outlook.fileattach"))
            {
                //outlook file attach
                return "Outlook.FileAttach.bin";
            }

            if (progId.Contains("mailmsgatt"))
            {
                //Outlook Mail Message attachment
                return "Outlook Attachment.msg";
            }

            if (progId.Contains("contentsstream"))
            {
                //some from an open-style container
                return "Contents.bin";
            }

            if (progId.Contains("package"))
            {
                //office container
                return "Package.bin";
            }

            return defaultValue;
        }

        /// <summary>
        /// Only four methods have a fixed title here; every other method, including Package and the
        /// Office storages, returns defaultValue.
        /// </summary>
        private static string GetDefaultFileTitleFromEmbeddingMethod(EmbeddingMethods method, string defaultValue = "EmbeddedFile.bin")
        {
            if (method == EmbeddingMethods.Acrobat)
            {
                //Acrobat Document
                return "Acrobat Document.pdf";
            }

            if (method == EmbeddingMethods.ContentsStream)
            {
                //some from an open-style container
                return "Contents.bin";
            }

            if (method == EmbeddingMethods.OutlookFileAttach)
            {
                //outlook file attach
                return "Outlook.FileAttach.bin";
            }

            if (method == EmbeddingMethods.MailMessageAttachment)
            {
                //Outlook Mail Message attachment
                return "Outlook Attachment.msg";
            }

            return defaultValue;
        }

        /// <summary>
        /// Chooses how an object is embedded from its ProgId and the names of the storage's
        /// entries, all compared in lower case. When no ProgId is passed, it is read from the
        /// CompObj stream, then from the fallback lookup.
        /// </summary>
        internal static EmbeddingMethods DetectEmbeddingMethod(DirectoryEntryList entries, string progId = "")
        {
            var eps = "\u0001OLE10NATIVE".ToLower();

            if (string.IsNullOrWhiteSpace(progId))
            {
                progId = (OleHelper.GetProgIdFromCompObj(entries) ?? "").ToLower();
                if (progId.Equals(string.Empty))
                {
                    progId = (OleHelper.GetProgIdForMissingCompObj(entries) ?? "").ToLower();
                }
            }
            else
            {
                progId = progId.ToLower();
            }

            // With no ProgId from any source, only the storage layout is left to decide by.
            if (string.IsNullOrEmpty(progId))
            {
                return DetectEmbeddingMethodFromStructure(entries);
            }

            // Each name is lowercased once here, so every Contains check below ignores case.
            var entryNames = new List<string>();
            foreach (DirectoryEntry e in entries)
            {
                entryNames.Add(e.Name.ToLower());
            }

            // Office ProgIds are decided by which entry is present, tested in the order package,
            // workbook, visiodocument. If none of them exists the result is still BiffStorage, so
            // no later rule is ever reached for an Office ProgId.
            if (IsOfficeProgId(progId))
            {
                if (entryNames.Contains("package"))
                {
                    return EmbeddingMethods.Package;
                }
                else if (entryNames.Contains("workbook"))
                {
                    return EmbeddingMethods.ExcelBiffStorage;
                }
                else if (entryNames.Contains("visiodocument"))
                {
                    return EmbeddingMethods.VisioStorage;
                }
                else
                {
                    return EmbeddingMethods.BiffStorage;
                }
            }

            // An Ole10Native stream counts as an Ole10Package only when the ProgId also contains
            // "package"; otherwise the next check classes it as Ole10Native.
            if ((progId.Contains("package") && entryNames.Contains(eps)))
            {
                return EmbeddingMethods.Ole10Package;
            }

            if (entryNames.Contains(eps))
            {
                return EmbeddingMethods.Ole10Native;
            }

            // Both the ProgId and one of the attachment entries are required. Without the entry,
            // the checks continue with the following rules.
            if (progId.Contains("outlook.fileattach"))
            {
                if (entryNames.Contains("attachment") ||
                    entryNames.Contains("\u0003mailattachment")) //'Attachment', '\3MailAttachment'
                {
                    return EmbeddingMethods.OutlookFileAttach;
                }
            }

            if (progId.Contains("mailmessageattach") || progId.Contains("mailmsgatt"))
            {
                return EmbeddingMethods.MailMessageAttachment;
            }

            if (progId.Contains("opendocument") &&
                    entryNames.Contains("package_stream"))
            {
                return EmbeddingMethods.PackageStream;
            }

            if (progId.Contains("acroexc") || progId.Contains("acrobat"))
            {
                if (entryNames.Contains("contents"))
                {
                    return EmbeddingMethods.Acrobat;
                }
            }

            if (progId.Contains("contentsstream") &&
                    entryNames.Contains("contents"))
            {
                return EmbeddingMethods.ContentsStream;
            }

            if (progId.Contains("snapsho"))
            {
                return EmbeddingMethods.SnapShot;
            }

            // A non-empty ProgId that matches no rule ends here as None; structure-only detection
            // is never tried for it.
            return EmbeddingMethods.None;
        }

        /// <summary>
        /// Decides from entry names alone, in a fixed priority order. A contents stream counts as
        /// Acrobat when its buffer is longer than 4 bytes and starts with "%PDF" in any case; any
        /// other contents stream is a ContentsStream.
        /// </summary>
        private static EmbeddingMethods DetectEmbeddingMethodFromStructure(DirectoryEntryList entries)
        {
            var entryNames = entries.Select(entry => entry.Name.ToLower()).ToList();

            if (entryNames.Contains("contents"))
            {
                var contents = entries.FindStream("contents", false);
                // Length > 4 means at least 5 bytes, so a contents buffer of exactly "%PDF" is
                // classed as ContentsStream.
                if (contents != null && (contents.Buffer.Length > 4) && Encoding.ASCII.GetString(contents.Buffer.Take(4).ToArray()).Equals("%pdf", StringComparison.OrdinalIgnoreCase))
                    return EmbeddingMethods.Acrobat;

                return EmbeddingMethods.ContentsStream;
            }

            if (entryNames.Contains("attachcontents"))
            {
                return EmbeddingMethods.OutlookFileAttach;
            }

            if (entryNames.Contains("mapimessage"))
            {
                return EmbeddingMethods.MailMessageAttachment;
            }

            if (entryNames.Contains("package"))
            {
                return EmbeddingMethods.Package;
            }

            // On this path an Ole10Native stream maps to Ole10Package, not Ole10Native as it does
            // when a ProgId is present.
            if (entryNames.Contains("\u0001OLE10NATIVE".ToLower()))
            {
                return EmbeddingMethods.Ole10Package;
            }

            return EmbeddingMethods.None;
        }

        /// <summary>
        /// The "picture" exclusion is tested first. A ProgId containing both "picture" and an
        /// Office fragment, such as "word.picture.8", is therefore not treated as Office. Visio,
        /// Publisher and Project fragments also count as Office.
        /// </summary>
        private static bool IsOfficeProgId(string progId)
        {
            if (progId.Contains("picture"))
            {
                // e.g. Paint.Picture
                return false;
            }

            if (excelSearchProgIds.Any(search => progId.Contains(search)))
            {
                return true;
            }

            if (wordSearchProgIds.Any(search => progId.Contains(search)))
            {
                return true;
            }

            if (powerPointSearchProgIds.Any(search => progId.Contains(search)))
            {
                return true;
            }

            if (progId.Contains("visio"))
            {
                return true;
            }

            if (progId.Contains("mspub"))
            {
                return true;
            }

            if (progId.Contains("msproj"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Takes the OpenXml branch on a trailing version of 12 or more or on the "msword"
        /// fragment. Inside it, Template plus Macro is tested before either alone. Example:
        /// "word.document.12" gives "Word Document.docx", while "word.document.8" gives "Word
        /// Document.doc".
        /// </summary>
        private static string GetWordDefaultFileName(string progId)
        {
            progId = (progId ?? "").ToLower();
            var progIdAttrs = GetOfficeProgIdAttributes(progId);

            if (progIdAttrs.HasFlag(OfficeProgIdAttributes.OpenXml) || progId.Contains(word07ProgIdString))
            {
                if (progIdAttrs.HasFlag(OfficeProgIdAttributes.Template) && progIdAttrs.HasFlag(OfficeProgIdAttributes.Macro))
                {
                    return "Word Document.dotm";
                }

                if (progIdAttrs.HasFlag(OfficeProgIdAttributes.Template))
                {
                    return "Word Document.dotx";
                }

                if (progIdAttrs.HasFlag(OfficeProgIdAttributes.Macro))
                {
                    return "Word Document.docm";
                }

                return "Word Document.docx";
            }

            return "Word Document.doc";
        }

        private static string GetExcelDefaultFileName(string progId)
        {
            progId = (progId ?? "").ToLower();
            var progIdAttrs = GetOfficeProgIdAttributes(progId);

            // Inside the OpenXml branch, Binary is checked first, so a binary ProgId yields .xlsb
            // even when it is also a template or macro. Example:
            // "excel.sheetbinarymacroenabled.12" sets OpenXml, Binary and Macro and returns "Excel
            // Worksheet.xlsb".
            if (progIdAttrs.HasFlag(OfficeProgIdAttributes.OpenXml) || progId.Contains(excel07ProgIdString))
            {
                if (progIdAttrs.HasFlag(OfficeProgIdAttributes.Binary))
                {
                    return "Excel Worksheet.xlsb";
                }

                if (progIdAttrs.HasFlag(OfficeProgIdAttributes.Template) && progIdAttrs.HasFlag(OfficeProgIdAttributes.Macro))
                {
                    return "Excel Template.xltm";
                }

                if (progIdAttrs.HasFlag(OfficeProgIdAttributes.Template))
                {
                    return "Excel Template.xltx";
                }

                if (progIdAttrs.HasFlag(OfficeProgIdAttributes.Macro))
                {
                    return "Excel Worksheet.xlsm";
                }

                return "Excel Worksheet.xlsx";
            }

            // Outside the OpenXml branch, a ProgId containing "chart" gets the chart title and all
            // others the .xls worksheet title.
            if (progId.Contains("chart"))
            {
                return "Excel Chart.xls";
            }

            return "Excel Worksheet.xls";
        }

        private static string GetPowerPointDefaultFileName(string progId)
        {
            progId = (progId ?? "").ToLower();
            var progIdAttrs = GetOfficeProgIdAttributes(progId);

            // Follows the same order as the Word case, with "mspresentation" also selecting the
            // OpenXml titles.
            if (progIdAttrs.HasFlag(OfficeProgIdAttributes.OpenXml) || progId.Contains(powerpoint07ProgId))
            {
                if (progIdAttrs.HasFlag(OfficeProgIdAttributes.Template) && progIdAttrs.HasFlag(OfficeProgIdAttributes.Macro))
                {
                    return "Powerpoint Document.potm";
                }

                if (progIdAttrs.HasFlag(OfficeProgIdAttributes.Template))
                {
                    return "Powerpoint Document.potx";
                }

                if (progIdAttrs.HasFlag(OfficeProgIdAttributes.Macro))
                {
                    return "Powerpoint Document.pptm";
                }

                return "Powerpoint Document.pptx";
            }

            // Outside the OpenXml branch, ProgIds containing "slideshow" get the slideshow title;
            // all others fall back to .ppt.
            if (progId.Contains("slideshow"))
            {
                return "Powerpoint Slideshow.ppsx";
            }

            return "Powerpoint Document.ppt";
        }

        /// <summary>
        /// Each flag comes from its own substring test, so any combination can be set, and OpenXml
        /// comes only from the trailing version. Example: "excel.sheetmacroenabled.12" gives
        /// OpenXml | Macro.
        /// </summary>
        private static OfficeProgIdAttributes GetOfficeProgIdAttributes(string progId)
        {
            progId = (progId ?? "").ToLower();
            var progIdAttrs = OfficeProgIdAttributes.None;

            // Versions below 12, or a ProgId with no trailing digits (version 0), leave OpenXml
            // unset.
            if (GetTrailingVersionFromMultiPartProgId(progId) >= 12) //ms office 2007+
            {
                progIdAttrs |= OfficeProgIdAttributes.OpenXml;
            }

            if (progId.Contains("template"))
            {
                progIdAttrs |= OfficeProgIdAttributes.Template;
            }

            if (progId.Contains("macro"))
            {
                progIdAttrs |= OfficeProgIdAttributes.Macro;
            }

            if (progId.Contains("binary"))
            {
                progIdAttrs |= OfficeProgIdAttributes.Binary;
            }

            return progIdAttrs;
        }

        private static int GetTrailingVersionFromMultiPartProgId(string progId)
        {
            // Splits on '|' so several ProgIds in one string are checked, and keeps the highest
            // trailing version. The appended 0 and the outer Math.Max both make 0 the lowest
            // possible result. Example: "word.document.8|word.document.12" gives max(8, 12, 0) =
            // 12.
            return Math.Max(progId.Split('|').Select(GetTrailingVersionFromProgId).Concat(new[] { 0 }).Max(), 0);
        }

        /// <summary>
        /// Collects the run of digit characters at the end, scanning from the right. Stack.ToArray
        /// returns the most recent push first, which restores left-to-right order: for
        /// "excel.sheet.12" it pushes '2' then '1' and yields "12". No trailing digits gives "",
        /// which fails to parse and returns 0, as does a run too large for int.
        /// </summary>
        private static int GetTrailingVersionFromProgId(string progId)
        {
            var stack = new Stack<char>();
            for (var i = progId.Length - 1; i >= 0; i--)
            {
                if (!char.IsNumber(progId[i]))
                {
                    break;
                }

                stack.Push(progId[i]);
            }

            var numberString = new string(stack.ToArray());

            var prodIdVersion = 0;
            if (int.TryParse(numberString, out prodIdVersion))
            {
                return prodIdVersion;
            }

            return 0;
        }
        #endregion
    }
}
