/*
 * Turns an ExportLoadFileDocument into an IxvaroExportDocument, copying and reshaping its metadata
 * and building the record path and folder each record is filed under. CreateIxvaroExportDocument
 * runs a fixed sequence: it rewrites name and path fields in place on the input, picks or reuses a
 * record path, fills the shared fields, then branches into email, communication or ordinary
 * document metadata before adding folder, file, duplicate and embedding data. Attachments read
 * their parent's record path and folder path from the doc info cache, keyed by family id, so a
 * family lands in one place. Record paths come from one of three builders chosen by export version
 * and folder settings, and each is held under a 240 character budget. CreateIxvaroExportErrorDoc
 * fills only the identity, path and error fields for documents that failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IXVARO.Dps.Meta;
using IXVARO.Eda.Processes.Export.IxvaroDirect.Interop;
using IXVARO.Eda.Util;
using IXVARO.FileIdentification;
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Util;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    /// <summary>
    /// Holds no per-document state: every field is set in the constructor and only read afterwards,
    /// so one instance can serve a whole export run.
    /// </summary>
    public class IxvaroExportDocCreator : IIxvaroExportDocCreator
    {
        /// <summary>
        /// Client labels that GetEmailClient returns for the file categories it recognises.
        /// </summary>
        internal const string LotusNotesEmailClient = "Lotus Notes";
        internal const string MsOutlookEmailClient = "MS Outlook";
        internal const string OutlookExpressEmailClient = "Outlook Express";
        /// <summary>
        /// Case time zone that every date is converted into from UTC by SetTimeZoneOffset.
        /// </summary>
        private readonly TimeZoneInfo _caseTimeZoneInfo;
        private readonly IIxvaroEdFolderManager _edFolderManager;
        private readonly IFileIdentificationProvider _fileTypeMapper;
        private readonly IIxvaroCaseDirectory _ixvaroCaseDirectory;
        /// <summary>
        /// Looked up by family id so attachments can take their parent's RecordPath and
        /// EdFolderPath instead of building their own.
        /// </summary>
        private readonly IIxvaroDocInfoCache _ixvaroDocInfoCache;
        private readonly IIxvaroSessionSourceManager _ixvaroSessionSourceManager;
        private IIxvaroSourceFileNameManager _ixvaroSourceFileNameManager;
        private readonly IIxvaroDocCatManager _ixvaroDocCatManager;
        private readonly IFile _File;
        private readonly IxvaroDocumentWriterConfig _writerConfig;

        /// <summary>
        /// The file type provider is made here from the factory rather than passed in, and both
        /// dedup pairs are derived once from the config so each document only copies them.
        /// </summary>
        public IxvaroExportDocCreator(IxvaroDocumentWriterConfig writerConfig, IIxvaroEdFolderManager edFolderManager, IIxvaroCaseDirectory ixvaroCaseDirectory, IIxvaroDocInfoCache ixvaroDocInfoCache, IIxvaroSessionSourceManager ixvaroSessionSourceManager, IIxvaroSourceFileNameManager ixvaroSourceFileNameManager, IIxvaroDocCatManager ixvaroDocCatManager, IFile file)
        {
            _fileTypeMapper = FileIdentificationFactory.CreateFileIdentificationProvider();
            _ixvaroDocInfoCache = ixvaroDocInfoCache;
            _ixvaroSessionSourceManager = ixvaroSessionSourceManager;
            _edFolderManager = edFolderManager;
            _ixvaroSourceFileNameManager = ixvaroSourceFileNameManager;
            _ixvaroDocCatManager = ixvaroDocCatManager;
            _ixvaroCaseDirectory = ixvaroCaseDirectory;
            _writerConfig = writerConfig;

            _caseTimeZoneInfo = writerConfig.TimeZoneInfo;
            _File = file;

            (DupMethod, DupScope) = GetDedupSettings(writerConfig.DedupMethod);
            (EDLCompatibilityDupMethod, EDLCompatibilityDupScope) = GetDedupSettings(writerConfig.EDLCompatibilityDedupMethod);
        }

        /// <summary>
        /// Turns a deduplication method into the method byte and scope letter written with
        /// duplicate data. Worked example: Md5Custodian gives (1, "C"), Sha1 gives (2, "G") and Md5
        /// gives (1, "G").
        /// </summary>
        private (byte method, string scope) GetDedupSettings(DeduplicationMethods dedupMethod)
        {
            // Md5 and Md5Custodian map to method 1, and the two remaining methods map to 2.
            byte method = dedupMethod == DeduplicationMethods.Md5 || dedupMethod == DeduplicationMethods.Md5Custodian ? (byte) 1 : (byte) 2;
            // Scope is "G" for Md5 and Sha1 and "C" for the custodian-scoped methods, so
            // method and scope vary independently.
            string scope = dedupMethod == DeduplicationMethods.Md5 || dedupMethod == DeduplicationMethods.Sha1 ? "G" : "C";

            return (method, scope);
        }

        /// <summary>
        /// Method and scope for documents without a parent dup id; the EDLCompatibility pair below
        /// is used when a parent dup id is present.
        /// </summary>
        private string DupScope { get; }
        private byte DupMethod { get; }
        private string EDLCompatibilityDupScope { get; }
        private byte EDLCompatibilityDupMethod { get; }

        /// <summary>
        /// Builds the full export record. The order of steps matters: the name and path fields on
        /// exportDoc are rewritten first because the record path and folder builders read them, and
        /// the email overrides are applied before any Populate call copies values out.
        /// </summary>
        public IxvaroExportDocument CreateIxvaroExportDocument(ExportLoadFileDocument exportDoc)
        {
            var ixvaroDoc = new IxvaroExportDocument();

            // Before anything else, update CompositeName and ContainerPath with new trailing digits method if this is a DAT v2 export
            if( _writerConfig.DirectExportVersion > 1 )
            {
                // Composite names keep their '?' separators here, while container paths are
                // escaped as folder names, which also encodes '?'.
                exportDoc.CompositeName = SafeIxvaroCompositeNameValue(exportDoc.CompositeName);
                exportDoc.ContainerPath = SafeIxvaroFolderNameValue(exportDoc.ContainerPath);
            }
            // Do this for all export types. Right now it only affects custodian since source name gets the equivalent treatment already.
            // If more fields need this level of treatment we should make a corresponding SafeIxvaroXValue method with its own semantics.
            exportDoc.Custodian = ToSafeIxvaroPathPart(exportDoc.Custodian);

            // An attachment whose family id is already cached reuses its parent's record path; any
            // other document, or an attachment whose parent is not cached, gets a newly built
            // path.
            var recordPath = exportDoc.IsAttachment && _ixvaroDocInfoCache.ContainsKey(exportDoc.FamilyPid)
                                    ? _ixvaroDocInfoCache[exportDoc.FamilyPid].RecordPath
                                    : ConstructIxvaroRecordPath(_ixvaroCaseDirectory.ImageDirectory, exportDoc);
            ixvaroDoc.RecordPath = recordPath;

            // Places new records after those already present. Example: MaxDocOrder 1000 and
            // Ordinal 5 give DocOrder 1005.
            ixvaroDoc.DocOrder = _writerConfig.MaxDocOrder + exportDoc.Ordinal;
            ixvaroDoc.EdaId = exportDoc.EdaId;
            ixvaroDoc.GUID = exportDoc.GUID;
            ixvaroDoc.EdaFamilyPid = exportDoc.FamilyPid;
            ixvaroDoc.DocID = exportDoc.ExportNumber;
            ixvaroDoc.ImportStation = Environment.MachineName;
            ixvaroDoc.HasExtProps = false; //Need to set it for appclient to work
            ixvaroDoc.ImportSessionId = exportDoc.SessionId;

            // Email values are overridden here so that the date, tag, file and email metadata
            // steps below all see the overridden values.
            if (exportDoc.IsEmail)
            {
                exportDoc.OverrideExportedValuesForEmails();
            }

            PopulateDateFields(ixvaroDoc, exportDoc);
            PopulateTagFields(ixvaroDoc, exportDoc);
            PopulateIxvaroDocFileFields(ixvaroDoc, exportDoc);

            // Exactly one metadata branch runs. Email takes priority over communication, and only
            // the ordinary document branch gets extended properties.
            if (exportDoc.IsEmail)
            {
                PopulateEmailMetadataFields(ixvaroDoc, exportDoc);
            }
            else if( exportDoc.IsCommunication )
            {
                PopulateCommunicationMetadataFields(ixvaroDoc, exportDoc );
            }
            else
            {
                PopulateDocMetadataFields(ixvaroDoc, exportDoc);
                PopulateDocExtendedMetadataFields(ixvaroDoc, exportDoc);
            }

            // The source id is looked up from the source file, source path and originator, so
            // documents that share all three get the same id.
            ixvaroDoc.EdSourceId = _ixvaroSessionSourceManager.GetIxvaroSourceId(exportDoc.SourceFile, exportDoc.SourcePath, exportDoc.Originator);
            PopulateEdFolder(ixvaroDoc, exportDoc);
            ixvaroDoc.TimeZoneInfo = _caseTimeZoneInfo;
            ixvaroDoc.CustodianName = exportDoc.Custodian;

            // Native and text file paths are read from exportDoc helpers, which may use the name
            // fields rewritten at the start of this method.
            ixvaroDoc.NativeFile = new IxvaroExportFile
            {
                FileExported = exportDoc.NativeFileExported,
                FileExists = exportDoc.NativeFileExists,
                FilePath = exportDoc.GetEdaNativeFilePath(),
                SourceAppFileType = exportDoc.GetSourceAppFileType()
            };

            // TextXStatus is "C" only when there is at least one unit of text and TextSource is
            // "0"; FtIndex is 1 when the document has text and 0 otherwise.
            ixvaroDoc.TextFile = new IxvaroExportTextFile
            {
                FileExported = exportDoc.TextFileExported,
                FileExists = exportDoc.TextFileExists,
                TextSource = exportDoc.TextSource,
                FilePath = exportDoc.GetEdaTextFilePath(),
                TextXStatus = (exportDoc.TextSize >= 1 && exportDoc.TextSource == "0") ? "C" : "N",
                OcrStatus = GetOcrStatus(exportDoc),
                FtIndex = (byte) (exportDoc.HasText?1:0)
            };

            // Duplicate data is added only when dedup is enabled; otherwise the dup fields keep
            // their defaults.
            PopulateDupFields(ixvaroDoc, exportDoc);

            //Attachment Fields
            ixvaroDoc.Attach = exportDoc.Attach;
            ixvaroDoc.IsAttachment = exportDoc.IsAttachment;
            ixvaroDoc.ErrorMessage = exportDoc.ErrorMessage;

            //Embedding Fields
            ixvaroDoc.PsArcX = (byte) (exportDoc.IsCompound ? 1 : 0);
            ixvaroDoc.PsOleX = (byte) (exportDoc.IsCompound ? 1 : 0);
            // SuspectOLE is only ever set to true here, never cleared.
            if (exportDoc.IsCompound) { ixvaroDoc.SuspectOLE = true; }
            ixvaroDoc.PsAttX = (byte) (exportDoc.IsCompoundChild ? 1 : 0);
            ixvaroDoc.PsOleX = (byte) (ixvaroDoc.PsOleX | (exportDoc.IsCompoundChild ? 1 : 0));

            return ixvaroDoc;
        }


        /// <summary>
        /// Fills duplicate fields along two paths. Without a parent dup id the document uses the
        /// main dedup settings; with one it uses the EDLCompatibility settings and takes the parent
        /// id as its own DupId.
        /// </summary>
        private void PopulateDupFields(IxvaroExportDocument ixvaroDoc, ExportLoadFileDocument exportDoc)
        {
            if (!_writerConfig.IsDupEnabled)
                return;
            
            ixvaroDoc.ReExportDupData = exportDoc.ReExportDupData;
            // Zero means there is no parent dup id, so the document's own dedup result applies.
            if (exportDoc.IxvaroParentDupId == 0)
            {
                ixvaroDoc.DupMethod = DupMethod;
                // When duplicates are excluded, DupId is forced to 0 and status to "N", and the
                // early return leaves the parent name, path and custodian fields unset.
                if( _writerConfig.IsDupExcluded )
                {
                    ixvaroDoc.DupId = 0;
                    ixvaroDoc.DupStatus = "N";
                    return;
                }
                else
                {
                    ixvaroDoc.DupId = exportDoc.DupId;
                    // Status order: "P" when the document has a duplicate, "N" when its DupId is
                    // 0, otherwise the scope letter. Example: HasDuplicate false with DupId 42
                    // under Md5Custodian gives "C".
                    ixvaroDoc.DupStatus = exportDoc.HasDuplicate ? "P" : exportDoc.DupId == 0 ? "N" : DupScope;
                }
            }
            else
            {
                ixvaroDoc.IxvaroParentDupId = exportDoc.IxvaroParentDupId;
                ixvaroDoc.DupMethod = EDLCompatibilityDupMethod;
                ixvaroDoc.DupId = exportDoc.IxvaroParentDupId;
                ixvaroDoc.DupStatus = EDLCompatibilityDupScope;
            }

            // Shared by both the own-dedup and parent-dup paths, so these are copied unless the
            // excluded branch returned early.
            ixvaroDoc.DupParentName = exportDoc.DupParentName;
            ixvaroDoc.DupParentPath = exportDoc.DupParentPath;
            ixvaroDoc.DupCustNames = exportDoc.DupCustNames;
            ixvaroDoc.DupCustPaths = exportDoc.DupCustPaths;
        }

        /// <summary>
        /// Builds a minimal record for a failed document. It picks the record path the same way as
        /// the full creator, but does not rewrite CompositeName, ContainerPath or Custodian first,
        /// so paths are built from the values as received.
        /// </summary>
        public IxvaroExportDocument CreateIxvaroExportErrorDoc(ExportLoadFileDocument exportDoc)
        {
            var ixvaroDoc = new IxvaroExportDocument();

            var recordPath = exportDoc.IsAttachment && _ixvaroDocInfoCache.ContainsKey(exportDoc.FamilyPid)
                                    ? _ixvaroDocInfoCache[exportDoc.FamilyPid].RecordPath
                                    : ConstructIxvaroRecordPath(_ixvaroCaseDirectory.ImageDirectory, exportDoc);
            ixvaroDoc.RecordPath = recordPath;

            ixvaroDoc.DocOrder = _writerConfig.MaxDocOrder + exportDoc.Ordinal;
            ixvaroDoc.EdaId = exportDoc.EdaId;
            ixvaroDoc.GUID = exportDoc.GUID;
            ixvaroDoc.EdaFamilyPid = exportDoc.FamilyPid;
            ixvaroDoc.DocID = exportDoc.ExportNumber;

            // We will need the edfolder so that we can do error reporting correctly
            PopulateEdFolder(ixvaroDoc, exportDoc);

            ixvaroDoc.DocExt = exportDoc.FileExtension;

            //Attachment and Error Info
            ixvaroDoc.Attach = exportDoc.Attach;
            ixvaroDoc.IsAttachment = exportDoc.IsAttachment;
            ixvaroDoc.ErrorMessage = exportDoc.ErrorMessage;

            return ixvaroDoc;
        }

        private bool TiffFileExists( string imageFile )
        {
            return _File.Exists(imageFile??"");
        }

        private int GetPageCount(string imageFile)
        {
            return 1;
        }

        private string GetImageExtension(string imageFile)
        {
            return Path.GetExtension(imageFile).Replace(".", "");
        }

        /// <summary>
        /// If a text file exists, status is "C" when TextSource is "1" and "N" otherwise. If no
        /// text file exists, status is "Y" only when the file type appears in
        /// Dps.ValidOcrFileTypes, and "N" otherwise.
        /// </summary>
        private static string GetOcrStatus(ExportLoadFileDocument doc)
        {
            if (doc.TextFileExists)
            {
                return doc.TextSource == "1" ? "C" : "N";
            }
            //We should be doing ocr if text file not found and the file might have text.
            return !Util.Dps.ValidOcrFileTypes.Contains(doc.FileType) ? "N" : "Y";
        }

        /// <summary>
        /// Extended properties store flags as the words Yes and No rather than as booleans.
        /// </summary>
        private static string BoolToLongString(bool val)
        {
            return val ? "Yes" : "No";
        }

        /// <summary>
        /// Keeps at most the first 50 characters. A description of exactly 50 characters passes
        /// through unchanged.
        /// </summary>
        private static string FormatFileDescription( string fileDescription )
        {
            return fileDescription.Length > 50 ? fileDescription.Substring(0,50) : fileDescription;
        }

        //Need to make sure period at the end of a file name is treated like a missing extension
        private static string ToSafeIxvaroPathPart( string pathPart )
        {
            // Null and empty values are returned unchanged, so a missing custodian stays missing
            // rather than becoming a placeholder.
            if (string.IsNullOrEmpty(pathPart))
                return pathPart;

            // Trimming happens first so that trailing whitespace cannot hide a final dot from the
            // check below.
            var fixedValue = pathPart.Trim().ToSafeWindowsPath("_");
            
            // Only one trailing dot is replaced. Example: "Smith, J." becomes "Smith, J_" and
            // "a.." becomes "a._".
            if (fixedValue.EndsWith("."))
            {
                fixedValue = fixedValue.Substring(0, fixedValue.Length - 1) + "_";
            }

            return fixedValue;
        }

        /// <summary>
        /// Whitespace-only names are returned as they are. Otherwise the name is escaped with '?'
        /// kept, because '?' separates container levels in a composite name; then one export
        /// extension is swapped and a subject placeholder is reworded.
        /// </summary>
        private static string SafeIxvaroCompositeNameValue(string compositeName)
        {
            if (string.IsNullOrWhiteSpace(compositeName))
                return compositeName;

            var fixedValue = SafeIxvaroFolderNameValue(compositeName, true );
            // Example: "box.nsf?memo.lnd" becomes "box.nsf?memo.htm". The Replace below handles
            // the same extension when it sits in the middle, before a '?'.
            if (fixedValue.EndsWith(".lnd"))
            {
                fixedValue = fixedValue.Substring(0, fixedValue.Length - 4) + ".htm";
            }

            fixedValue = fixedValue.Replace(".lnd?", ".htm?");

            fixedValue = fixedValue.Replace("[No Subject]", "(No Subject/Filename)");

            return fixedValue.ToSafeWindowsPath("_");
        }

        /// <summary>
        /// Escapes a value for use as one folder name. Special mail store folder names lose their
        /// wrapper, and reserved characters become ampersand escapes; the ampersand itself is not
        /// escaped, so escapes already in the input pass through. Backslash is encoded only when
        /// asked, and '?' is encoded unless the value is a composite name.
        /// </summary>
        private static string SafeIxvaroFolderNameValue(string s, bool isCompositeName = false, bool encodeDirectorySeparator = false)
        {
            if (string.IsNullOrEmpty(s))
                return s;

            // Trim runs before the trailing dot check below, so "Notes. " still ends in a dot when
            // checked.
            var buf = new StringBuilder(s.Trim());

            // Replacements run in order, so "|" is replaced before the "&#124;" entity; both end
            // up as the same escape.
            buf = buf.Replace("($Inbox)", "Inbox")
                    .Replace("($Sent)", "Sent")
                    .Replace("($Calendar)", "Calendar")
                    .Replace("($Meetings)", "Meetings")
                    .Replace("($Contacts)", "Contacts")
                    .Replace("($ToDo)", "ToDo")
                    .Replace("($Journal)", "Journal")
                    .Replace("($Drafts)", "Drafts")
                    .Replace("($Trash)", "Trash")
                    .Replace("<", "&3c") /* --------------------------------------- */
                    .Replace(">", "&3e") /*  From Litigation Analyst Desktop code   */
                    .Replace(":", "&3a") /* Make sure these values are not parsable */
                    .Replace("\"", "&22") /*   From Legacy IXVARO6 WriteTaggingFile    */
                    .Replace("/", "&2f") /* --------------------------------------- */
                    .Replace("|", "&7c") /* --------------------------------------- */
                    .Replace("&#124;", "&7c") // new one
                    .Replace("&#63;", "&3f") /* --------------------------------------- */
                    .Replace("*", "&2a"); /* --------------------------------------- */

            if( encodeDirectorySeparator )
            {
                // Not all metadata values will need that character encoded
                buf = buf.Replace("\\", "&5c");
            }

            if (!isCompositeName)
            {
                // If we are not actually SafeIxvaroCompositeNameValue, making the value safe will encode '?' characters
                buf = buf.Replace("?", "&3f");
            }
            // NOTE: KCura removes trailing periods from Folder paths, so IXVARO needs this handling here for edfolders.
            if (buf.Length > 0 && buf[buf.Length - 1] == '.')
            {
                buf.Remove(buf.Length - 1, 1)
                   .Append("&2e");
            }

            return buf.ToString();
        }

        /// <summary>
        /// Chooses the record path builder. Version 1 or lower uses the original layout; later
        /// versions use the legacy-style layout when legacy folders are requested or no order-by
        /// columns are set, and otherwise the enhanced layout with order-by folders.
        /// </summary>
        string ConstructIxvaroRecordPath( string baseDirectory, ExportLoadFileDocument exportDoc )
        {
            if (_writerConfig.DirectExportVersion <= 1)
            {
                return ConstructIxvaroRecordPathOrig(baseDirectory, exportDoc);
            }

            if (_writerConfig.UseLegacyFolderStructure || _writerConfig.ExportSetOrderBys == null || _writerConfig.ExportSetOrderBys.Length == 0)
            {
                return ConstructIxvaroRecordPathEx(baseDirectory, exportDoc);
            }

            return ConstructEnhancedRecordPath(baseDirectory, exportDoc);
        }

        /// <summary>
        /// Builds custodian\source\relative directories\container levels, then trims spaces and
        /// dots before separators, shortens the result to fit 240 characters minus the base
        /// directory length with a "(..)" marker, and makes it safe. MakeRelativePath throws when
        /// SourcePath or Directory is null or empty, so this path needs both.
        /// </summary>
        private string ConstructIxvaroRecordPathOrig(string baseDirectory, ExportLoadFileDocument exportDoc)
        {
            // Generally, isIxvaroRecordPath won't need to be trimmed. But in some cases if the '?' char is in the last position, it can lead to the result being trimmed (leaving '?' as the last character).
            var pathParts = new List<string>();

            // Separator and wildcard characters are turned into underscores so the custodian
            // always forms exactly one folder level.
            var custodian = exportDoc.Custodian.ToSafeWindowsFileName("_").Replace("\\", "_", StringComparison.InvariantCultureIgnoreCase).Replace("/", "_", StringComparison.InvariantCultureIgnoreCase).Replace("?", "_", StringComparison.InvariantCultureIgnoreCase).Replace("*", "_", StringComparison.InvariantCultureIgnoreCase);
            pathParts.Add(custodian);
            pathParts.Add(exportDoc.Source);

            string relativePath = MakeRelativePath(exportDoc.SourcePath, exportDoc.Directory);
            if (relativePath.Any())
                pathParts.AddRange(relativePath.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries));

            // Turning '?' into '\' makes each container level inside the composite name its own
            // folder. Example: "box.pst?Inbox?msg" gives folders box.pst, Inbox and msg.
            string surrogateContainer = exportDoc.CompositeName.Replace("?", "\\", StringComparison.InvariantCultureIgnoreCase).Replace("*", "_", StringComparison.InvariantCultureIgnoreCase).ToSafeWindowsPath("_");

            if (surrogateContainer.Any())
                pathParts.AddRange(surrogateContainer.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries));

            // Path.HasExtension on the container string tells the shortener whether the last part
            // is a file name.
            return TrimTrailingSpaceAndDot(string.Join($"{Path.DirectorySeparatorChar}", pathParts)).ToShortenedFilePath(Path.HasExtension(surrogateContainer), false, false, "(..)", 240 - baseDirectory.Length).ToSafeWindowsPath("_");
        }

        /// <summary>
        /// Drops a leading backslash so the result stays relative to the base directory, then
        /// applies the 240 character limit.
        /// </summary>
        private string ConstructIxvaroRecordPathEx(string baseDirectory, ExportLoadFileDocument exportDoc)
        {
            var curPath = GetFileRecordPath(exportDoc);

            if (curPath.StartsWith("\\")) 
                curPath = curPath.Substring(1);

            return ShortenPath(baseDirectory, curPath, exportDoc);
        }

        // When called with no arguments, this routine behaves same as None export folder structure option from LAWDALITE!
        private string GetFileRecordPath(ExportLoadFileDocument exportDoc, bool stripSourceDir = false )
        {
            // Returns a path relative to the source for loose files and MIME stores, and a path
            // inside the mail store for non-MIME store items, where the file path points at the
            // store itself.
            string recordPath;

            // isIxvaroRecordPaths returned a path in different ways, depending on the type of the mail store contains the item
            // I merged the code, it is NOT very clear what we are doing or why, basically we strip the source dir part
            // from the full file path. Do not forget that for container items (and non mime mailstore contained items), file path
            // is generally pointing to the mailstore (ost, pst, nsf). Hence many rules can be defined in the double negative!

            // If full path does not point to a container file
            if (exportDoc.MailStoreId == 0 || exportDoc.MailStoreCat.IsMimeMailStore())
            {
                // If stripSourceDir requested and if full path does not point to a file 
                // Apparently, we assume path might be pointing to a width file with the 
                // filename that needs to be stripped from the file's directory name.
                if (stripSourceDir)
                {
                    // With stripSourceDir the source folder itself is removed. Example: SourcePath
                    // "C:\Data\Src" and Directory "C:\Data\Src\A" give "\A".
                    recordPath = exportDoc.Directory.StripBackslash().Replace(exportDoc.SourcePath.StripBackslash(), string.Empty);
                }
                else
                {
                    // Without stripSourceDir only the source's parent is removed, so the source
                    // folder name stays. With the same example the result is "\Src\A".
                    recordPath = exportDoc.Directory.StripBackslash().Replace(exportDoc.SourcePath.StripBackslash().GetDirectoryNameSafe(), string.Empty);
                }

                // This branch returns before TrimTrailingSpaceAndDot, so only mail store paths get
                // that cleanup here.
                return recordPath;
            }
            // If file is contained by a (non-mime) mailstore
            else
            {
                switch(exportDoc.MailStoreCat)
                {
                    case FileCategory.LotusNotesStore:
                        // Notes store items are filed under the store file name followed by their
                        // container path.
                        recordPath = Path.Combine(exportDoc.MailStoreFilename, exportDoc.ContainerPath);
                        break;
                    case FileCategory.OutlookStore:
                        // An .ost store contributes its file name without extension as an extra
                        // top folder; any other store of this category uses just the container
                        // path.
                        recordPath = Path.GetExtension(exportDoc.MailStoreFilename).ToLower() == ".ost" ? Path.Combine(Path.GetFileNameWithoutExtension(exportDoc.MailStoreFilename), exportDoc.ContainerPath) : exportDoc.ContainerPath;
                        break;
                    default:
                        recordPath = exportDoc.ContainerPath;
                        break;
                }
            }
            
            recordPath = TrimTrailingSpaceAndDot(recordPath);
            return recordPath;
        }

        /// <summary>
        /// Cleans folder segments that end in spaces or a dot, judged only where a backslash
        /// follows, so the final segment is left as is.
        /// </summary>
        private static string TrimTrailingSpaceAndDot(string path)
        {
            // The loop is needed because each pass removes one space before each backslash.
            // Example: "a  \b" becomes "a \b" and then "a\b".
            while (path.Contains(" \\"))
                path = path.Replace(@" \", @"\");

            // Replaces one dot before each backslash. Example: "Reports.\x" becomes "Reports_\x",
            // while "a..\x" becomes "a._\x".
            if (path.Contains(".\\"))
                path = path.Replace(@".\", @"_\");

            return path;
        }

        /// <summary>
        /// Prefixes one folder per configured order-by column, in configured order, then appends
        /// the record path with the source folder stripped. Columns other than the three handled
        /// add nothing.
        /// </summary>
        private string ConstructEnhancedRecordPath( string baseDirectory, ExportLoadFileDocument exportDoc )
        {
            var pathParts = new StringBuilder();

            foreach( var col in _writerConfig.ExportSetOrderBys )
            {
                switch( col )
                {
                    case Models.ExportConfig.ExportSetOrderBy.Custodian:
                        // Backslash is encoded in these values so that a custodian, session or
                        // source name cannot add extra folder levels.
                        pathParts.Append(@"\" + SafeIxvaroFolderNameValue(exportDoc.Custodian, false, encodeDirectorySeparator: true));
                        break;
                    case Models.ExportConfig.ExportSetOrderBy.Session:
                        pathParts.Append(@"\" + SafeIxvaroFolderNameValue(exportDoc.Session, false, encodeDirectorySeparator: true));
                        break;
                    case Models.ExportConfig.ExportSetOrderBy.Source:
                        pathParts.Append(@"\" + SafeIxvaroFolderNameValue(exportDoc.Source, false, encodeDirectorySeparator: true));
                        break;
                }
            }

            // stripSourceDir is passed as true because the source already appears as an order-by
            // folder when configured.
            var recPath = GetFileRecordPath(exportDoc, true);

            if (recPath.StartsWith("\\")) 
                recPath = recPath.Substring(1);

            if (!string.IsNullOrEmpty(recPath)) 
                pathParts.Append(@"\" + recPath);

            var curPath = pathParts.ToString();

            if( curPath.StartsWith( "\\" ) )
                curPath = curPath.Substring( 1 );

            return ShortenPath( baseDirectory, curPath, exportDoc );
        }

        /// <summary>
        /// Fits base plus relative path under 240 characters. Example: base length 200 and relative
        /// length 50 total 250, so maxFolders is 40 and the first 35 characters of the relative
        /// path are kept, with a trailing backslash stripped and "(..)" added.
        /// </summary>
        private string ShortenPath(string ixvaroPath, string relativePath, ExportLoadFileDocument exportDoc)
        {
            var result = string.Empty;

            if( ( ixvaroPath.Length + relativePath.Length ) >= 240 )
            {
                int maxFolders = 240 - ixvaroPath.Length;
                // With 5 or fewer characters left there is no room for a cut path plus its marker,
                // so the original builder's own shortening is used instead. Example: a base of 236
                // characters leaves 4.
                if( maxFolders <= 5 )
                {
                    result = ConstructIxvaroRecordPathOrig(ixvaroPath, exportDoc);
                }
                else
                {
                    result = relativePath.Left(maxFolders - 5).StripBackslash() + "(..)";
                }
            }
            else
            {
                // Path.Combine with a single argument returns it unchanged, so this step only
                // makes the path safe.
                result = Path.Combine(relativePath).ToSafeWindowsPath("_");
            }

            return result;
        }


        // This function differs from PathUtils.MakeRelativePath in its exception handling behavior.  This functin could be moved if needed
        private static string MakeRelativePath(string fromPath, string toPath)
        {
            // Empty inputs throw rather than return a default, so callers must supply both paths.
            if (string.IsNullOrEmpty(fromPath)) throw new ArgumentNullException("fromPath");
            if (string.IsNullOrEmpty(toPath)) throw new ArgumentNullException("toPath");

            // A trailing backslash makes Uri treat each path as a directory; without it the last
            // folder of fromPath would be dropped from the comparison.
            var fromUri = new Uri(fromPath.AddBackslash());
            var toUri = new Uri(toPath.AddBackslash());

            // path can't be made relative.
            if (fromUri.Scheme != toUri.Scheme)
                return toPath;

            // Example: from "C:\Data\Src" to "C:\Data\Src\A\B" gives "A/B/", which is unescaped
            // and turned into "A\B\". Equal paths give an empty string.
            var relativeUri = fromUri.MakeRelativeUri(toUri);
            var relativePath = Uri.UnescapeDataString(relativeUri.ToString());

            if (toUri.Scheme.ToUpperInvariant() == "FILE")
            {
                relativePath = relativePath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            }

            return relativePath;
        }

        /// <summary>
        /// Non-email documents get an empty client. Recognised email categories get a fixed label,
        /// and any other category keeps the client already on the document.
        /// </summary>
        private string GetEmailClient(ExportLoadFileDocument doc)
        {
            if (!doc.IsEmail)
            {
                return string.Empty;
            }

            switch (doc.FileCat)
            {
                case FileCategory.LotusNotesItem:
                    return LotusNotesEmailClient;

                case FileCategory.MailFileMsg:
                case FileCategory.OutlookItem:
                    return MsOutlookEmailClient;

                case FileCategory.MailFileMime:
                case FileCategory.StoreBasedMime:
                    return OutlookExpressEmailClient;

                default:
                    return doc.EmailClient;
            }
        }

        /// <summary>
        /// Every date goes through the same UTC to case time zone conversion, and null dates stay
        /// null.
        /// </summary>
        private void PopulateDateFields(IxvaroExportDocument ixvaroDoc, ExportLoadFileDocument exportDoc)
        {
            ixvaroDoc.AppointmentEnd = SetTimeZoneOffset(exportDoc.AppointmentEnd);
            ixvaroDoc.AppointmentStart = SetTimeZoneOffset(exportDoc.AppointmentStart);
            ixvaroDoc.FileCreated = SetTimeZoneOffset(exportDoc.Created);
            ixvaroDoc.LastAccessed = SetTimeZoneOffset(exportDoc.DateAccessed);
            ixvaroDoc.LastModified = SetTimeZoneOffset(exportDoc.LastMod);
            ixvaroDoc.LastPrinted = SetTimeZoneOffset(exportDoc.LastPrint);
            ixvaroDoc.DateLowerBound = SetTimeZoneOffset(exportDoc.DateFilterLowerBound);
            ixvaroDoc.DateUpperBound = SetTimeZoneOffset(exportDoc.DateFilterUpperBound);
        }

        /// <summary>
        /// Splits on ';' with empty entries kept and adds the tag extension to each part. Example:
        /// "A;B" gives two tags, each ending in IxvaroTagExtension.
        /// </summary>
        private void PopulateTagFields(IxvaroExportDocument ixvaroDoc, ExportLoadFileDocument exportDoc)
        {
            if (!string.IsNullOrWhiteSpace(exportDoc.Tags))
            {
                var tagList = exportDoc.Tags.Split(';').ToList();
                foreach (var tag in tagList)
                {
                    ixvaroDoc.Tags.Add(tag + IxvaroExportDocument.IxvaroTagExtension);
                }
            }
        }

        /// <summary>
        /// Only the two Office categories get extended properties. For these, comment and tracked
        /// change flags are always written, and sheet or slide flags depend on the mapped Office
        /// type.
        /// </summary>
        private void PopulateDocExtendedMetadataFields(IxvaroExportDocument ixvaroDoc, ExportLoadFileDocument exportDoc)
        {
            switch (exportDoc.FileCat)
            {
                case FileCategory.OfficeBin:
                case FileCategory.OfficeXml:

                    ixvaroDoc.HasExtProps = true;
                    ixvaroDoc.ExtProps["HasComments"] = BoolToLongString(exportDoc.HasComments);
                    ixvaroDoc.ExtProps["HasTrackChanges"] = BoolToLongString(exportDoc.HasTrackedChanges);

                    switch( MapOfficeFileType( exportDoc.FileType ) )
                    {
                        case OfficeCategory.Excel:
                            ixvaroDoc.ExtProps["HasHiddenRowCol"] = BoolToLongString(exportDoc.HasHiddenRowsCols);
                            ixvaroDoc.ExtProps["HasHiddenSheet"] = BoolToLongString(exportDoc.HasHiddenSheets);
                            break;
                        case OfficeCategory.PowerPoint:
                            ixvaroDoc.ExtProps["HiddenSlides"] = BoolToLongString(exportDoc.HasHiddenSlides);
                            ixvaroDoc.ExtProps["SpeakerNotes"] = BoolToLongString(exportDoc.HasSpeakerNotes);
                            break;
                        default:
                            // We're only setting the extprops for the types listed above. 
                            // Fall though and let the setting of the custom props below take care of it
                            break;
                    }

                    // Custom properties are written last and use the same keys, so a custom
                    // property with the same name as a flag above replaces that flag.
                    PopulateCustomProps(ixvaroDoc, exportDoc);

                    break;
            }
        }

        /// <summary>
        /// Uses the file identification provider made in the constructor to map a numeric file type
        /// to its Office category.
        /// </summary>
        private OfficeCategory MapOfficeFileType( int fileType )
        {
            var fileTypeInfo = _fileTypeMapper.IdentifyFileType(fileType);
            return fileTypeInfo.OfficeCategory;
        }

        private void PopulateDocMetadataFields(IxvaroExportDocument ixvaroDoc, ExportLoadFileDocument exportDoc)
        {
            ixvaroDoc.Author = exportDoc.Author;
            ixvaroDoc.Categories = exportDoc.Categories;
            ixvaroDoc.Comments = exportDoc.Comments;
            ixvaroDoc.Keywords = exportDoc.Keywords;
            ixvaroDoc.LastAuthor = exportDoc.LastAuthor;
            ixvaroDoc.Organization = exportDoc.Organization;
            // Only the exact value "0" is changed, and it becomes an empty string; values such as
            // "00" or "10" pass unchanged.
            ixvaroDoc.Revision = exportDoc.Revision.Equals("0", StringComparison.OrdinalIgnoreCase) ? exportDoc.Revision.TrimStart('0') : exportDoc.Revision;
            ixvaroDoc.Subject = exportDoc.Subject;
            ixvaroDoc.Title = exportDoc.Title;
            // The application name is cut to 50 characters, like the file description.
            ixvaroDoc.ApplicationName = exportDoc.Application.Length > 50 ? exportDoc.Application.Substring(0,50) : exportDoc.Application;
            ixvaroDoc.HasHiddenText = exportDoc.HasHiddenText;
        }

        /// <summary>
        /// Works out a path for the document and asks the folder manager for the matching EdFolder.
        /// Attachments reuse the parent's cached folder path unless the parent is a communication.
        /// </summary>
        private void PopulateEdFolder(IxvaroExportDocument ixvaroDoc, ExportLoadFileDocument exportDoc)
        {
            string edFilePath;

            //If attachment or email attachment then use the parent folder.
            if ((exportDoc.IsAttachment || exportDoc.IsEmailAttachment) && _ixvaroDocInfoCache.ContainsKey(exportDoc.FamilyPid) && !exportDoc.ParentCat.IsCommunication())
            {
                edFilePath = _ixvaroDocInfoCache[exportDoc.FamilyPid].EdFolderPath;
            }
            else
            {
                //Determine which file path to use.
                if (exportDoc.MailStoreCat.IsNonMimeMailStore())
                {
                    // For a non-MIME store, the part of the composite name after the last
                    // "storefile?" is kept. Example: "C:\x\box.pst?Inbox\Msg" with store file
                    // "box.pst" gives "Inbox\Msg".
                    var nonMimedPos = exportDoc.CompositeName.LastIndexOf(exportDoc.MailStoreFilename + "?");
                    edFilePath = exportDoc.CompositeName.Substring((nonMimedPos + exportDoc.MailStoreFilename.Length + 1));

                    if (exportDoc.MailStoreCat.IsNotesStore())
                    {
                        // Notes store paths keep the store file name as their top folder.
                        edFilePath = exportDoc.MailStoreFilename + "\\" + edFilePath;
                    }

                    edFilePath = edFilePath.ToShortenedFilePath(true, false, true, "(..)");
                }
                else if (exportDoc.Level == 0 || _ixvaroSourceFileNameManager.IsFromMimeMailStore(exportDoc))
                {
                    //If top level doc we use the folder path.
                    edFilePath = exportDoc.Directory.ToShortenedFilePath(false, false, true, "(..)");
                }
                else
                {
                    //Use the last part of the Composite name which is the nearest container.
                    var containerPos = exportDoc.CompositeName.LastIndexOf("?");
                    // A child item uses the part after the last '?', its nearest container; with
                    // no '?' the whole composite name is used. All three branches shorten with the
                    // "(..)" marker.
                    edFilePath = containerPos > -1 ? exportDoc.CompositeName.Substring(containerPos + 1).ToShortenedFilePath(true, false, true, "(..)") : exportDoc.CompositeName.ToShortenedFilePath(true, false, true, "(..)");
                }
            }

            //Get the edfolder from the edfolder manager
            ixvaroDoc.EdFolder = _edFolderManager.GetEdFolder(edFilePath);
        }

        /// <summary>
        /// Copies email fields with light reformatting. Recipient lists get a space after each ';',
        /// and categories and keywords switch ';' to ','.
        /// </summary>
        private void PopulateEmailMetadataFields(IxvaroExportDocument ixvaroDoc, ExportLoadFileDocument exportDoc)
        {
            ixvaroDoc.EMailClient = GetEmailClient(exportDoc);
            ixvaroDoc.Headers = exportDoc.Headers;
            ixvaroDoc.MsgClass = exportDoc.MsgClass;
            // Example: "a@x;b@y" becomes "a@x; b@y".
            ixvaroDoc.To = exportDoc.To.Replace(";", "; ").Trim();
            ixvaroDoc.From = exportDoc.From;
            ixvaroDoc.Cc = exportDoc.CC.Replace(";", "; ").Trim();
            ixvaroDoc.Bcc = exportDoc.BCC.Replace(";", "; ").Trim();
            ixvaroDoc.EmailSubject = exportDoc.EmailSubject;
            ixvaroDoc.Conversation = exportDoc.ConversationTopic;
            ixvaroDoc.ConversationIndex = exportDoc.ConversationIndex;
            ixvaroDoc.EntryId = exportDoc.EntryId;
            // Only the outer angle brackets are removed from message ids. Example: "<id@host>"
            // becomes "id@host".
            ixvaroDoc.InReplyToId = exportDoc.InReplyToId.TrimStart('<').TrimEnd('>');
            ixvaroDoc.IntMsgId = exportDoc.IntMsgId.TrimStart('<').TrimEnd('>');
            ixvaroDoc.ThreadId = exportDoc.ConversationId;
            ixvaroDoc.Received = SetTimeZoneOffset( exportDoc.Received );
            ixvaroDoc.Sent = SetTimeZoneOffset( exportDoc.Sent );
            ixvaroDoc.Importance = exportDoc.Importance;
            ixvaroDoc.Sensitivity = exportDoc.Sensitivity;
            ixvaroDoc.DelivReceipt = exportDoc.DelivReceipt;
            ixvaroDoc.ReadReceipt = exportDoc.ReadReceipt;
            ixvaroDoc.Unread = exportDoc.UnRead;
            ixvaroDoc.Categories = exportDoc.Categories.Replace(";", ",").Trim();
            ixvaroDoc.Keywords = exportDoc.Keywords.Replace(";", ",").Trim();
            ixvaroDoc.FromDomain = exportDoc.FromDomain;
        }

        /// <summary>
        /// Communication records have no separate last modified value, so LastModified is set from
        /// the Sent time.
        /// </summary>
        private void PopulateCommunicationMetadataFields(IxvaroExportDocument ixvaroDoc, ExportLoadFileDocument exportDoc)
        {
            ixvaroDoc.EntryId = exportDoc.EntryId;
            ixvaroDoc.CommunicationType = exportDoc.CommunicationType.ToString();
            ixvaroDoc.Imei = exportDoc.Imei;
            ixvaroDoc.From = exportDoc.From;
            ixvaroDoc.ContactFrom = exportDoc.ContactFrom;
            ixvaroDoc.To = exportDoc.To.Replace(";", "; ").Trim();
            // Contacts get the same "; " spacing as the recipient list.
            ixvaroDoc.ContactTo = exportDoc.ContactTo.Replace(";", "; ").Trim();
            ixvaroDoc.Subject = exportDoc.Subject;
            ixvaroDoc.Sent = SetTimeZoneOffset(exportDoc.Sent);
            ixvaroDoc.LastModified = SetTimeZoneOffset(exportDoc.Sent);
            ixvaroDoc.DailyThreadId = exportDoc.DailyThreadId;
            ixvaroDoc.MasterThreadId = exportDoc.MasterThreadId;
            ixvaroDoc.ApplicationName = exportDoc.Application;
            ixvaroDoc.CallDuration = exportDoc.CallDuration;
            ixvaroDoc.SourcePhoneNumbers = exportDoc.SourcePhoneNumbers;
            ixvaroDoc.CommunicationStatus = exportDoc.CommunicationStatus;
            ixvaroDoc.MsgDeleted = exportDoc.MsgDeleted;
        }

        /// <summary>
        /// The file name, source file name and document category come from the managers; the other
        /// fields are copied from the export document or formatted locally.
        /// </summary>
        private void PopulateIxvaroDocFileFields(IxvaroExportDocument ixvaroDoc, ExportLoadFileDocument exportDoc)
        {
            ixvaroDoc.FileType = exportDoc.FileType;
            ixvaroDoc.FileDescription = FormatFileDescription(exportDoc.FileDescription);
            ixvaroDoc.Filename = _ixvaroSourceFileNameManager.GetIxvaroFileName(exportDoc);
            ixvaroDoc.SourceFile = _ixvaroSourceFileNameManager.GetIxvaroSourceFile(exportDoc);
            ixvaroDoc.DocExt = exportDoc.FileExtension;
            ixvaroDoc.OrigExt = exportDoc.OrigExt;
            ixvaroDoc.IsSuspectExt = exportDoc.IsSuspectExt;
            ixvaroDoc.DocCat = _ixvaroDocCatManager.GetDocCat(exportDoc);
            ixvaroDoc.Filesize = exportDoc.ExportNativeFileSize;
            ixvaroDoc.Language = exportDoc.Languages;
            ixvaroDoc.MD5Hash = exportDoc.Md5Hash;
            ixvaroDoc.Sha1Hash = exportDoc.Sha1Hash;
            ixvaroDoc.Password = exportDoc.Password;
            ixvaroDoc.DateSource = (byte) exportDoc.DateSource;
        }

        /// <summary>
        /// Treats the stored value as UTC and converts it to the case time zone. Example: 12:00 UTC
        /// in a zone at UTC-5 without daylight saving gives 07:00.
        /// </summary>
        private DateTime? SetTimeZoneOffset(DateTime? timeValue)
        {
            return timeValue.HasValue ? (DateTime?)TimeZoneInfo.ConvertTimeFromUtc(timeValue.Value, _caseTimeZoneInfo) : null;
        }

        /// <summary>
        /// Returns false when there are no custom properties and true after copying them. A
        /// repeated field name keeps the last value written.
        /// </summary>
        private bool PopulateCustomProps(IxvaroExportDocument ixvaroDoc, ExportLoadFileDocument exportDoc)
        {
            if( exportDoc.CustomProps.Count == 0 )
            {
                return false;
            }

            foreach( var customProp in exportDoc.CustomProps )
            {
                ixvaroDoc.ExtProps[customProp.FieldName] = customProp.FieldValue;
            }

            return true;
        }
    }
}
