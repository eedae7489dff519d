/*
 * Builds in-memory lookups from the case models and export settings, then uses them to fill the
 * derived fields of each ExportDocument: directory and source paths, extensions, message format,
 * output file names and folders, and duplicate data. SetEnabledBehaviors should run before
 * InitializeLookups, because the language and tag lookups are built only when their behavior flags
 * are set. InitializeLookups must have run before SetStandardFields, which reads DirectoryLookup
 * and ExportLocationLookup. Derived readers call SetStandardFields once per document. The reader
 * keeps the last top-level container it resolved, so consecutive children of the same container
 * need only one database lookup.
 */
using IXVARO.Dps;
using IXVARO.Eda.Data;
using IXVARO.Eda.Models;
using IXVARO.EdaData;
using IXVARO.EdaData.Exports;
using IXVARO.EdaData.Import;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Tagging;
using IXVARO.FileIdentification;
using IXVARO.LanguageRecognition;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;
using System.Data.SqlClient;
using IXVARO.EdaCommon.Util;

namespace IXVARO.Eda.Processes.Export
{
    /// <summary>
    /// Reads an export set, manages the lookups for directory, custodian, language data.
    /// This class does not handle the fill of the documents or child documents.
    /// </summary>
    public abstract class ExportSetReaderBase : DataManagerBase
    {
        #region Constants
        protected const string ListFieldDelimiter = ";";
        protected const string ListFieldDelimiterEscape = "&#59"; // &#59 will be displayed as ';' for the user, but internally it will not behave like a delimiter
        #endregion Constants

        #region Public Properties
        /// <summary>
        /// Gets or sets the batch size for the read.
        /// </summary>
        public int BatchSize { get; set; }
        /// <summary>
        /// Both setters are protected, so only derived readers record these timings.
        /// </summary>
        public TimeSpan InitializationTime { get; protected set; }
        public TimeSpan TotalFetchTime { get; protected set; }
        /// <summary>
        /// Gets the enabled behaviors for this export set reader.
        /// </summary>
        public ExportBehaviors EnabledBehaviors { get; protected set; }

        /// <summary>
        /// Each member is a distinct bit, so behaviors combine with | and are tested with HasFlag.
        /// </summary>
        [Flags]
        public enum ExportBehaviors
        {
            None = 0,
            ContentFields = 1 << 0,
            AttachmentFields = 1 << 1,
            DuplicateFields = 1 << 2,
            LanguageFields = 1 << 3,
            TagFields = 1 << 4,
            TagListField = 1 << 5,
            EmailThreadingFields = 1 << 6,
            NearDupeFields = 1 << 7,
            EdFolderPathField = 1 << 8,
            /// <summary>
            /// Equals 1 | 2 | 16 | 32 = 51, the starting set that SetEnabledBehaviors assigns
            /// before adding case-specific flags.
            /// </summary>
            BaseFields = ContentFields | AttachmentFields | TagFields | TagListField,
        }
        #endregion Public Properties

        #region Protected Properties
        protected bool IsInitialized { get; set; }
        /// <summary>
        /// Used by SetStandardFields as the ordinal for documents whose own Ordinal is 0.
        /// </summary>
        protected int BackupOrdinal { get; set; }
        /// <summary>
        /// Keyed by source id; it is rebuilt whenever InitializeLookups runs without
        /// loadTagLookupOnly.
        /// </summary>
        protected IDictionary<int, ExportSourceInfo> SourceInfoLookup;

        protected IXVARO.EdaData.Exports.Export Export { get; private set; }
        /// <summary>
        /// These lookups stay null until InitializeLookups builds them.
        /// </summary>
        public Dictionary<int, string> DirectoryLookup { get; private set; }
        protected Dictionary<int, string> CustodianLookup { get; private set; }
        public Dictionary<int, string> TagNameLookup { get; private set; }
        public Dictionary<int, List<int>> DocTagLookup { get; private set; }
        protected Dictionary<int, string> LangNameLookup { get; private set; }
        protected Dictionary<int, ExportMailStoreInfo> MailStoreInfoLookup { get; private set; }
        protected Dictionary<int, string> ExportLocationLookup { get; private set; }
        #endregion Protected Properties

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ExportSetReaderBase"/> class.
        /// </summary>
        /// <param name="edaCase">The eda case.</param>
        /// <param name="export">The export.</param>
        public ExportSetReaderBase(IEdaCase edaCase, IXVARO.EdaData.Exports.Export export) : base(edaCase)
        {
            this.Export = export;
        }
        #endregion Constructors

        #region Public Methods
        /// <summary>
        /// Initializes lookup dictionaries
        /// </summary>
        /// <param name="loadTagLookupOnly">This method should be called again with this set to true when about to load tags in the GetDocuments method</param>
        protected void InitializeLookups(bool loadTagLookupOnly = false)
        {
            // With loadTagLookupOnly set, every non-tag lookup keeps the value from the earlier
            // call, and only the tag dictionaries are rebuilt.
            if (!loadTagLookupOnly)
            {
                // ToDictionary throws if the model returns two rows with the same key, so each
                // inventory id, directory id and so on must be unique.
                MailStoreInfoLookup = EdaCase.MailStoreModel.GetMailStoreExportData().
                    ToDictionary(k => k.InventoryId,
                    v => new ExportMailStoreInfo() { Filename = v.Filename, Category = (FileCategory)v.FileCat }); ;
                DirectoryLookup = EdaCase.DirectoryEntryModel.GetAllDirectoryEntries().ToDictionary(k => k.Id, v => v.Path);
                CustodianLookup = EdaCase.CustodianModel.GetAllCustodians().ToDictionary(k => k.Id, v => v.Name);
                // Keeps only the folder of each location's file name. For example,
                // "D:\Out\Set1\doc" becomes "D:\Out\Set1".
                ExportLocationLookup = EdaCase.ExportModel.GetLocationsForExport(Export.ID).ToDictionary(el => el.Id, el => Path.GetDirectoryName(el.FileNameWithoutExtension));
                // for LPF
                SourceInfoLookup = new Dictionary<int, ExportSourceInfo>();

                // SourceInfoLookup.Add throws if two rows share a SourceId.
                foreach (var source in EdaCase.ImportSessionsModel.GetImportSessionDataForExport())
                {
                    string path = "";
                    // For LPF sources, the text before the first '?' is kept and passed through
                    // StripBackslash. Collection files keep their containing folder. Every other
                    // source type keeps its path unchanged.
                    if (source.Type == SourceType.FromLPF)
                    {
                        // LPFs could have \\?\x86... but LPF WFs likely falsely point to lpf
                        var split = source.SourcePath.Split('?');
                        if (split.Length > 0)
                        {
                            path = split[0].StripBackslash();
                        }
                    }
                    else if (source.Type == SourceType.CollectionFile)
                    {
                        path = Path.GetDirectoryName(source.SourcePath);
                    }
                    else
                    {
                        path = source.SourcePath;
                    }
                    var exportSourceData = new ExportSourceInfo()
                    {
                        Id = source.SourceId,
                        SourceName = source.SourceName,
                        SourcePath = path,
                        ImportSessionName = source.ImportSessionName,
                        ImportSessionId = source.ImportSessionId
                    };
                    SourceInfoLookup.Add(source.SourceId, exportSourceData);
                }
                // Built only when language recognition is enabled for the case, so this depends on
                // EnabledBehaviors being set first.
                if (EnabledBehaviors.HasFlag(ExportBehaviors.LanguageFields))
                {
                    LangNameLookup = new Dictionary<int, string>();
                    foreach (var value in Enum.GetValues(typeof(KnownLanguages)))
                    {
                        int key = (int)value;
                        // Enum.GetValues can return several names that share one numeric value.
                        // This guard keeps the first name, and without it Add would throw on the
                        // repeat.
                        if (!LangNameLookup.ContainsKey(key))
                        {
                            LangNameLookup.Add(key, value.ToString());
                        }
                    }

                }
            }
            // Skipped after ClearTaggingBehaviors, which removes both flags, so the tag
            // dictionaries keep their earlier value or stay null.
            if (EnabledBehaviors.HasFlag(ExportBehaviors.TagFields) ||
                EnabledBehaviors.HasFlag(ExportBehaviors.TagListField))
            {
                // Replacing ';' with '_' keeps every tag name free of the character used as
                // ListFieldDelimiter.
                TagNameLookup = EdaCase.TaggingModel.GetTagsForExport(Export.ID).ToDictionary(k => k.ID, v => v.Name.Replace(';', '_'));

                // Maps each inventory id to the ids of its tags.
                DocTagLookup = EdaCase.TaggingModel.GetDocTagInfoForExport(Export.ID)
                    .ToDictionary(x => x.InventoryId,
                    y => y.Tags.Select(z => z.ID).ToList());
            }
        }

        /// <summary>
        /// The order of steps matters. The ordinal and the file extension are settled first. The
        /// message format is chosen next, because SetTargetPaths reads MessageFormat and Ordinal to
        /// build default titles and may replace FileExtension for email.
        /// </summary>
        protected void SetStandardFields(ExportDocument doc)
        {
            // An Ordinal of 0 counts as unset. It must be replaced before SetTargetPaths, because
            // default file titles and the subfolder number are built from the ordinal.
            if (doc.Ordinal == 0)
            {
                doc.Ordinal = BackupOrdinal;
            }
            // An unknown directory id yields "", so later path joins still work.
            doc.Directory = DirectoryLookup.GetValueOrDefault(doc.DirectoryId!) ?? "";
            doc.Importance = DpsEmail.GetImportance(doc.ImportanceValue, false);
            doc.Sensitivity = DpsEmail.GetSensitivity(doc.SensitivityValue, false);
            // Computed once from the file name. It fills a blank FileExtension and, for suspect
            // extensions, records the name-based extension as OrigExt.
            var currentFileExt = GetFileExtension(doc);

            if (string.IsNullOrWhiteSpace(doc.FileExtension))
            {
                doc.FileExtension = currentFileExt;
            }
            if (doc.IsSuspectExt == true)
            {
                doc.OrigExt = currentFileExt;
            }
            doc.MessageFormat = SelectMessageFormat(doc);
            // A document is an attachment when its family id differs from its own EDA id. A
            // top-level item is its own family parent.
            doc.IsAttachment = !(doc.FamilyPid == doc.EdaId);
            // Evaluated before SetTargetPaths fills in default titles, so these flags reflect only
            // titles the document already carried.
            doc.NativeFileExported = !String.IsNullOrEmpty(doc.ExportNativeFileTitle);
            doc.TextFileExported = !String.IsNullOrEmpty(doc.ExportTextFileTitle);
            SetTargetPaths(doc);

            if (string.IsNullOrEmpty(doc.SourceFile))
            {
                // A top-level item (Level 0) takes its path from its directory and file name.
                // Nested items take the source file of their top-level container.
                if (doc.Level == 0)
                {
                    doc.SourceFile = doc.Directory.CombinePathSafe(doc.FileName!);
                }
                else
                {
                    // Reuses the cached container while consecutive documents share an
                    // InventoryPid, so documents read in container order cause one lookup per
                    // container.
                    if (_containerData == null || _containerData.InventoryPid != doc.InventoryPid)
                    {
                        _containerData = GetContainerData(doc.InventoryPid);
                    }
                    // GetContainerData returns null when no top-level info exists. SourceFile then
                    // stays empty, and the null cache forces a fresh lookup for the next child.
                    if (_containerData != null)
                    {
                        doc.SourceFile = _containerData.SourceFile;
                    }
                }
            }
            if (string.IsNullOrEmpty(doc.NativeFilePath))
            {
                doc.NativeFilePath = doc.SourceFile;
            }
            var record = DupeRecord.ParseDupData(doc.DupData);
            doc.HasDuplicate = record.HasDuplicate;
            doc.DupId = record.DupParentId;
            doc.ReExportDupData = record.ReExportDupData;

            // Duplicate parent and custodian names and paths are copied only when EDL
            // compatibility is off. HasDuplicate, DupId and ReExportDupData are always set.
            if (!EdaCase.Properties.EDLCompatibilityEnabled)
            {
                doc.DupParentName = record.DupParentName;
                doc.DupParentPath = record.DupParentPath;
                doc.DupCustNames = record.DupCustodianNames;
                doc.DupCustPaths = record.DupCustodianPaths;
            }
        }

        /// <summary>
        /// Resolves the top-level file of a container to its directory plus file name, using the
        /// same directory lookup as top-level documents.
        /// </summary>
        private ContainerData GetContainerData(int inventoryPid)
        {
            var topLevelFileInfo = EdaCase.InventoryItemModel.GetTopLevelFileInfo(inventoryPid);
            if (topLevelFileInfo != null)
            {
                var dir = DirectoryLookup.GetValueOrDefault(topLevelFileInfo.DirectoryId!) ?? "";
                var filename = topLevelFileInfo.Filename;
                var sourceFile = dir.CombinePathSafe(filename!);

                return new ContainerData()
                {
                    InventoryPid = topLevelFileInfo.InventoryPid,
                    SourceFile = sourceFile
                };
            }
            return null!;
        }

        /// <summary>
        /// Example: the config is Native with Html as auxiliary, and the message class is
        /// "IPM.Note" with a To field over 16384 characters. Native is refused, so Html is
        /// returned. With a Native auxiliary, or a non-IPM.NOTE class, the result falls back to
        /// Native.
        /// </summary>
        private MessageFormats SelectMessageFormat(ExportDocument document)
        {
            if (document.FileCat == FileCategory.OutlookItem)
            {
                var exportConfig = Export.GetExportConfig();
                switch (exportConfig.MessageFormat)
                {
                    case MessageFormats.Native:
                        if (CanOutlookMessageBeNative(document))
                        {
                            return MessageFormats.Native;
                        }
                        else if (exportConfig.AuxiliaryMessageFormat != MessageFormats.Native &&
                            CanOutlookMessageBeHtml(document))
                        {
                            return exportConfig.AuxiliaryMessageFormat;
                        }
                        else
                        {
                            return MessageFormats.Native;
                        }
                    // For a non-native configured format, Outlook items use it only when their
                    // class starts with IPM.NOTE; otherwise they stay Native.
                    default:
                        if (CanOutlookMessageBeHtml(document))
                        {
                            return exportConfig.MessageFormat;
                        }
                        else
                        {
                            return MessageFormats.Native;
                        }
                }
            }
            else if (document.FileCat == FileCategory.Ics || document.IsCommunication)
            {
                // Calendar items and communications are always Html, whatever the export config
                // says.
                return MessageFormats.Html;
            }
            else if (document.FileCat == FileCategory.MailFileMime || document.FileCat == FileCategory.StoreBasedMime)
            {
                // MIME mail uses the configured format without the Outlook checks.
                return Export.GetExportConfig().MessageFormat;
            }

            return MessageFormats.Native;
        }

        private void SetTargetPaths(ExportDocument document)
        {
            SetTargetDirectory(document);

            var textFileTitle = document.ExportTextFileTitle;
            if (string.IsNullOrEmpty(document.ExportTextFileTitle))
            {
                // For example, export number "ABC0001" with ordinal 7 gives "ABC0001-7.txt" before
                // sanitizing.
                textFileTitle = $"{document.ExportNumber}-{document.Ordinal}.txt";
            }
            document.ExportTextFileTitle = textFileTitle.ToSafeWindowsFileName("_");

            var nativeFileTitle = document.ExportNativeFileTitle;
            // For AT-225 we need overwrite/replace functionality during cat/repl process.
            if (string.IsNullOrEmpty(nativeFileTitle) || document.ForceOverwrite)
            {
                // ForceOverwrite regenerates the title even when one was already stored. The base
                // is always "<number>-<ordinal>.ntv", and an extension may be appended.
                nativeFileTitle = $"{document.ExportNumber}-{document.Ordinal}.ntv";
                // Email picks its extension from the chosen format. For example, a native Outlook
                // item becomes "ABC0001-7.ntv.msg". A native email of any other category gets no
                // extension, and FileExtension is left as it was.
                if (document.IsEmail)
                {
                    string extension = null;
                    if (document.MessageFormat == MessageFormats.Native)
                    {
                        switch (document.FileCat)
                        {
                            case FileCategory.OutlookItem:
                                extension = "msg";
                                break;
                            case FileCategory.MailFileMime:
                            case FileCategory.StoreBasedMime:
                                extension = "eml";
                                break;
                            case FileCategory.Ics:
                                extension = "ics";
                                break;
                            default:
                                break;
                        }
                    }
                    else if (document.MessageFormat == MessageFormats.Html)
                    {
                        extension = "htm";
                    }
                    else if (document.MessageFormat == MessageFormats.Mhtml)
                    {
                        extension = "mht";
                    }
                    if (!string.IsNullOrEmpty(extension))
                    {
                        document.FileExtension = extension;
                        nativeFileTitle = nativeFileTitle + "." + extension;
                    }
                }
                else if (document.IsCommunication)
                {
                    document.FileExtension = "html";
                    nativeFileTitle = nativeFileTitle + "." + document.FileExtension;
                }
                else if (!string.IsNullOrWhiteSpace(document.FileExtension))
                {
                    nativeFileTitle = nativeFileTitle + "." + document.FileExtension;
                }
                // Placeholders get ".txt" after any extension, for example
                // "ABC0001-7.ntv.pdf.txt".
                if (document.IsPlaceholder)
                {
                    nativeFileTitle += ".txt";
                }
                document.ExportNativeFileTitle = nativeFileTitle.ToSafeWindowsFileName("_");
            }
            // The existence checks run only for file types the config includes. Otherwise
            // NativeFileExists and TextFileExists keep their prior values.
            var destPath = Path.Combine(document.ExportRootDirectory!, document.ExportSubDirectory!);
            ExportConfig exportConfig = Export.GetExportConfig();

            if (exportConfig.IncludeNativeFiles)
            {
                document.NativeFileExists = File.Exists(Path.Combine(destPath, document.ExportNativeFileTitle));
            }
            if (exportConfig.IncludeTextFiles)
            {
                document.TextFileExists = File.Exists(Path.Combine(destPath, document.ExportTextFileTitle));
            }
        }

        private void SetTargetDirectory(ExportDocument document)
        {
            ExportConfig exportConfig = Export.GetExportConfig();
            // The export location folder wins. The config's ExportDirectory is used only when the
            // location is unknown or empty.
            document.ExportRootDirectory = ExportLocationLookup.GetValueOrDefault(document.ExportLocationId!);
            if (string.IsNullOrEmpty(document.ExportRootDirectory))
            {
                document.ExportRootDirectory = exportConfig.ExportDirectory;
            }
            if (string.IsNullOrEmpty(document.ExportSubDirectory))
            {
                // Calculate the subdirectory if this document did not get a subdirectory during export.  The subdirectory is used by the UI to open/locate the file.
                document.ExportSubDirectory = Math.Ceiling(((double)document.Ordinal / exportConfig.DocumentsPerFolder)).ToString().PadLeft(3, '0');
            }
        }

        /// <summary>
        /// The extension is sanitized with "_" and a leading dot is removed, so if the helper
        /// yields ".pdf" the result is "pdf". A bare "." becomes "". The result is never null.
        /// </summary>
        private static string GetFileExtension(ExportDocument document)
        {
            var ext = document.FileName.GetFileExtensionSafe(10) ?? "";
            if (ext.Length > 0)
            {
                ext = ext.ToSafeWindowsFileName("_");
                if (ext == ".")
                {
                    // Double check if the file extension dividing character is the last character.
                    // If so, default to an empty string for the extension
                    ext = "";
                }
                else if (ext.StartsWith("."))
                {
                    ext = ext.Substring(1, ext.Length - 1);
                }
            }
            return (ext ?? "").Trim();
        }

        /// <summary>
        /// The prefix test ignores case, so "IPM.Note.SMIME" also qualifies.
        /// </summary>
        private static bool CanOutlookMessageBeHtml(ExportDocument document)
        {
            return document.MsgClass.StartsWith("IPM.NOTE", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// To, CC and BCC are checked separately, with null treated as empty. One field over 16384
        /// characters, or more than 1200 ';'-separated parts, rules out native. A trailing ';'
        /// counts as an extra empty part.
        /// </summary>
        private static bool CanOutlookMessageBeNative(ExportDocument document)
        {
            foreach (var recipientsField in new string[] { document.To, document.CC, document.BCC })
            {
                // Outlook's combined recipient limit is 16,596, but we're designating number_of_recipients*1024+4
                // quotes around the recipient name here, which means the recipient name should be limited to
                // (16,596 - 4) / 1,024 = ~16. But since actual recipient names can be larger than 1 KB, we're
                // erring on the side of caution here and designating native message status only if the combined 
                // recipients string is no longer than 16 KB.
                if ((recipientsField ?? "").Length > 16384)
                {
                    return false;
                }
                // Also, typical maximum number of recipients for each field in Outlook is 1,200.
                if ((recipientsField ?? "").Split(';').Length > 1200)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Assigns rather than adds, so calling this after ClearTaggingBehaviors turns the tag
        /// flags back on. The field match on "EdFolderPath" is exact and case-sensitive.
        /// </summary>
        public void SetEnabledBehaviors()
        {
            EnabledBehaviors = ExportBehaviors.BaseFields;
            if (EdaCase.Properties.DeduplicationEnabled)
            {
                EnabledBehaviors |= ExportBehaviors.DuplicateFields;
            }
            if (EdaCase.Properties.LanguageRecognitionEnabled)
            {
                EnabledBehaviors |= ExportBehaviors.LanguageFields;
            }
            if (EdaCase.Properties.EmailThreadingEnabled)
            {
                EnabledBehaviors |= ExportBehaviors.EmailThreadingFields;
            }
            if (EdaCase.Properties.NearDupeEnabled)
            {
                EnabledBehaviors |= ExportBehaviors.NearDupeFields;
            }
            if ((Export.IsApiExport &&
                Export.Type == IXVARO.EdaData.ExportType.RollingReview) ||
                Export.GetExportConfig().ExportFields.Any(x => x.Name.Equals("EdFolderPath")) //builder export with the EdFolderPath field
                )
            {
                EnabledBehaviors |= ExportBehaviors.EdFolderPathField;
            }
        }
        #endregion Public Methods

        /// <summary>
        /// Starts as an empty container rather than null. It is replaced whenever SetStandardFields
        /// sees a nested document from a different container.
        /// </summary>
        private ContainerData _containerData = new ContainerData();

        /// <summary>
        /// Removes both tag bits, so a later InitializeLookups call builds no tag dictionaries.
        /// </summary>
        public void ClearTaggingBehaviors()
        {
            EnabledBehaviors &= ~ExportBehaviors.TagFields;
            EnabledBehaviors &= ~ExportBehaviors.TagListField;
        }

        /// <summary>
        /// Cache entry pairing a container's inventory id with its resolved source file path.
        /// </summary>
        private class ContainerData
        {
            public int InventoryPid { get; set; }
            public string SourceFile { get; set; }
        }
    }

    #region  ExportSetReaderBase Supporting Classes
    /// <summary>
    /// SourcePath is already normalized by source type when InitializeLookups builds this object.
    /// </summary>
    public class ExportSourceInfo
    {
        public string SourcePath { get; set; }
        public string ImportSessionName { get; set; }
        public int ImportSessionId { get; set; }
        public string SourceName { get; set; }
        public int Id { get; set; }
    }
    /// <summary>
    /// Holds each mail store's file name and its file category, converted from the stored numeric
    /// value.
    /// </summary>
    public class ExportMailStoreInfo
    {
        public string Filename { get; set; }
        public FileCategory Category { get; set; }
    }

    #endregion ExportSetReaderBase Supporting Classes
}
