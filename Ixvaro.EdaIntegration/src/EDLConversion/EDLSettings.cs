/*
 * Loads EDL options from an INI-style settings file into typed properties and writes them back on
 * request. A caller gets an instance only through Create, which asks a file configuration factory
 * for an INI provider bound to the given path. The object passes itself to that provider as the
 * container, and the constructor calls Load at once, so a returned instance already holds the
 * loaded values. Each public property carries an IniField attribute naming its section and key.
 * Save hands the current property values back to the same provider and path.
 */
using System;

using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Configuration;
using VELMELIA.GenUtils.Encryption;
using IXVARO.EdaCommon.Encryption;

namespace Ixvaro.EdaIntegration.EDLConversion
{
    /// <summary>
    /// Holds EDL specific configuration settings which are kept in a settings file.
    /// </summary>
    internal class EDLSettings : IEDLSettings, IConfigurationSettingsContainer
    {

        /// <summary>
        /// The single provider made in the constructor. Load and Save both go through it, so every
        /// read and write of this object uses the path and Encryptor fixed at creation.
        /// </summary>
        private readonly IConfigurationProvider configurationProvider;

        /// <summary>
        /// Private, so the only way in is Create. The provider is built with this object as its
        /// container argument, and Load runs before the constructor returns. A caller therefore
        /// never sees an instance that has skipped Load.
        /// </summary>
        private EDLSettings(string path, IFileConfigurationFactory fileConfigurationFactory)
        {
            // The field is assigned before Load is called. If the factory or Load throws, no
            // instance is returned, and Create passes the exception on to its caller.
            configurationProvider = fileConfigurationFactory.CreateIniConfigurationProvider(path, new Encryptor(), this);
            // Load comes after the assignment above because it is called through
            // configurationProvider. Calling it first would dereference a null field.
            configurationProvider.Load();
        }

        #region Mapping
        /// <summary>
        /// Each attribute takes the section name, then a value typed like the property (an int for
        /// int properties, a string for string ones), then the key name. Properties are sorted by
        /// property name, not by section. Action, ActiveHash, CalendarHashFields, DedupEnabled,
        /// EmailHashFields, NotesContactHashFields and Scope all share DEDUP_SETTINGS but lie
        /// scattered through the list.
        /// </summary>
        [IniField("DEDUP_SETTINGS", 0, "DEDUP_Action")]
        public int Action { get; set; }

        /// <summary>
        /// Action and ActiveHash use DEDUP_ keys but carry no Dedup prefix, so searching properties
        /// by prefix misses them.
        /// </summary>
        [IniField("DEDUP_SETTINGS", 1, "DEDUP_ActiveHash")]
        public int ActiveHash { get; set; }

        /// <summary>
        /// ANDOR and Text1 both carry 2, and Text2 below carries 0. These three are ints, while the
        /// two Value entries that follow are strings.
        /// </summary>
        [IniField("ADVANCED_EMAIL_SETTINGS", 2, "EXCLUDE_EML_DateRangeCriteriaANDOR")]
        public int AdvEmailDateRangeCriteriaANDOR { get; set; }

        [IniField("ADVANCED_EMAIL_SETTINGS", 2, "EXCLUDE_EML_DateRangeCriteriaText1")]
        public int AdvEmailDateRangeCriteriaText1 { get; set; }

        [IniField("ADVANCED_EMAIL_SETTINGS", 0, "EXCLUDE_EML_DateRangeCriteriaText2")]
        public int AdvEmailDateRangeCriteriaText2 { get; set; }

        /// <summary>
        /// The date-range bounds are held as plain text in the file's own format. Nothing in this
        /// class parses them into DateTime, so any format check falls to whoever reads the
        /// property.
        /// </summary>
        [IniField("ADVANCED_EMAIL_SETTINGS", "24-Jun-2010 00:00:00 AM", "EXCLUDE_EML_DateRangeCriteriaValue1")]
        public string AdvEmailDateRangeCriteriaValue1 { get; set; }

        [IniField("ADVANCED_EMAIL_SETTINGS", "24-Jun-2010 11:59:59 PM", "EXCLUDE_EML_DateRangeCriteriaValue2")]
        public string AdvEmailDateRangeCriteriaValue2 { get; set; }

        /// <summary>
        /// The on/off switch for the date-range criteria above is an int carrying 0, not a bool.
        /// Readers compare it with a number.
        /// </summary>
        [IniField("ADVANCED_EMAIL_SETTINGS", 0, "EXCLUDE_EML_EnableDateRangeCriteria")]
        public int AdvEmailEnableDateRangeCriteria { get; set; }

        /// <summary>
        /// The ARC_ keys live in ARCHIVE_SETTINGS. The properties swap the ARC_ key prefix for
        /// Archive.
        /// </summary>
        [IniField("ARCHIVE_SETTINGS", 1, "ARC_ArcAsAttach")]
        public int ArchiveArcAsAttach { get; set; }

        [IniField("ARCHIVE_SETTINGS", 1, "ARC_Enabled")]
        public int ArchiveEnabled { get; set; }

        /// <summary>
        /// The separator is a one-character string, "?", not a char. Changing the property type
        /// would also mean changing the attribute value's type.
        /// </summary>
        [IniField("ARCHIVE_SETTINGS", "?", "ARC_FilenameSep")]
        public string ArchiveFilenameSep { get; set; }

        [IniField("ARCHIVE_SETTINGS", "", "ARC_IgnoreExtensions")]
        public string ArchiveIgnoreExtensions { get; set; }

        [IniField("ARCHIVE_SETTINGS", 1, "ARC_IncArcSource")]
        public int ArchiveIncArcSource { get; set; }

        [IniField("ARCHIVE_SETTINGS", 0, "ARC_IncEmbeddedArcSource")]
        public int ArchiveIncEmbeddedArcSource { get; set; }

        [IniField("ARCHIVE_SETTINGS", 1, "ARC_NestFilenames")]
        public int ArchiveNestFilenames { get; set; }

        /// <summary>
        /// The hash-field masks (CalendarHashFields, EmailHashFields, NotesContactHashFields) are
        /// plain ints with fixed attribute values. This class does no bit handling on them.
        /// </summary>
        [IniField("DEDUP_SETTINGS", 131071, "DEDUP_CalendarHashFields")]
        public int CalendarHashFields { get; set; }

        /// <summary>
        /// DedupEnabled sits here by alphabetical order, away from Action and ActiveHash, though
        /// all three share DEDUP_SETTINGS.
        /// </summary>
        [IniField("DEDUP_SETTINGS", 0, "DEDUP_Enabled")]
        public int DedupEnabled { get; set; }

        /// <summary>
        /// DenistAction belongs to NIST_SETTINGS but its key starts with DENIST_, not NIST_. A
        /// search by section prefix would miss it.
        /// </summary>
        [IniField("NIST_SETTINGS", 0, "DENIST_Action")]
        public int DenistAction { get; set; }

        /// <summary>
        /// The DOCID pads are strings, not ints, so leading zeros survive. "0000" read as an int
        /// would become 0 and lose its width of four.
        /// </summary>
        [IniField("DOCID_SETTINGS", "0000", "DOCID_Attach_Pad")]
        public string DocidAttachPad { get; set; }

        [IniField("DOCID_SETTINGS", "000000", "DOCID_InvID_Pad")]
        public string DocidInvIDPad { get; set; }

        [IniField("DOCID_SETTINGS", "", "DOCID_Prefix")]
        public string DocidPrefix { get; set; }

        [IniField("DOCID_SETTINGS", ".", "DOCID_Separator")]
        public string DocidSeparator { get; set; }

        /// <summary>
        /// The session and investigation pads each carry six zeros as text, against four for the
        /// attachment pad. The widths live only in these strings.
        /// </summary>
        [IniField("DOCID_SETTINGS", "000000", "DOCID_SessionID_Pad")]
        public string DocidSessionIDPad { get; set; }

        /// <summary>
        /// DocidValue is text as well. "00000001" keeps its eight characters, while an int would
        /// hold 1.
        /// </summary>
        [IniField("DOCID_SETTINGS", "00000001", "DOCID_Value")]
        public string DocidValue { get; set; }

        /// <summary>
        /// Most EMAIL_SETTINGS switches are ints carrying 0 or 1. The few string entries below
        /// differ from them in type.
        /// </summary>
        [IniField("EMAIL_SETTINGS", 1, "EML_ExtractAttachments")]
        public int EmailExtractAttachments { get; set; }

        [IniField("EMAIL_SETTINGS", 0, "EML_GMT")]
        public int EmailGMT { get; set; }

        [IniField("DEDUP_SETTINGS", 639, "DEDUP_EMailHashFields")]
        public int EmailHashFields { get; set; }

        [IniField("EMAIL_SETTINGS", "", "EML_IgnoreExtensions")]
        public string EmailIgnoreExtensions { get; set; }

        [IniField("EMAIL_SETTINGS", 0, "EML_LotusExcludeMimeBodyAttachments")]
        public int EmailLotusExcludeMimeBodyAttachments { get; set; }

        [IniField("EMAIL_SETTINGS", 1, "EML_LotusExtractRTFImage")]
        public int EmailLotusExtractRTFImage { get; set; }

        [IniField("EMAIL_SETTINGS", 1, "EML_LotusRTFWarning")]
        public int EmailLotusRTFWarning { get; set; }

        /// <summary>
        /// EmailMimeStrictMode is a string carrying "True", unlike the int flags around it. Readers
        /// must compare text, not a number.
        /// </summary>
        [IniField("EMAIL_SETTINGS", "True", "EML_MimeStrictMode")]
        public string EmailMimeStrictMode { get; set; }

        /// <summary>
        /// The name gives the unit, kilobytes. The attribute carries 512 as an int.
        /// </summary>
        [IniField("EMAIL_SETTINGS", 512, "EML_MimeVerificationSearchDepthKb")]
        public int EmailMimeVerificationSearchDepthKb { get; set; }

        /// <summary>
        /// Both extension overrides are one string. Here "*.msg;*.oft" keeps its semicolon inside
        /// the value, and any splitting into patterns is left to the reader.
        /// </summary>
        [IniField("EMAIL_SETTINGS", "*.msg;*.oft", "EML_Msg_ExtensionOverride")]
        public string EmailMsgExtensionOverride { get; set; }

        [IniField("EMAIL_SETTINGS", 0, "EML_MSGFormat")]
        public int EmailMSGFormat { get; set; }

        [IniField("EMAIL_SETTINGS", 0, "EML_MSGFormatEx")]
        public int EmailMSGFormatEx { get; set; }

        /// <summary>
        /// A single wildcard pattern stored as text. Nothing here checks that it is well formed.
        /// </summary>
        [IniField("EMAIL_SETTINGS", "__substg*", "EML_MsgVerificationStoragePattern")]
        public string EmailMsgVerificationStoragePattern { get; set; }

        /// <summary>
        /// EmailOutlookFolderTypes, like GeneralReprocessItem, carries 31 as a plain int. This
        /// class leaves its meaning to its readers.
        /// </summary>
        [IniField("EMAIL_SETTINGS", 31, "EML_OutlookFolderTypes")]
        public int EmailOutlookFolderTypes { get; set; }

        [IniField("EMAIL_SETTINGS", 0, "EML_RemoveIndents")]
        public int EmailRemoveIndents { get; set; }

        [IniField("EMAIL_SETTINGS", "*.eml", "EML_Rfc822_ExtensionOverride")]
        public string EmailRfc822ExtensionOverride { get; set; }

        [IniField("EMAIL_SETTINGS", 0, "EML_SMTPHeaders")]
        public int EmailSMTPHeaders { get; set; }

        [IniField("EMAIL_SETTINGS", 1, "EML_SortDirection")]
        public int EmailSortDirection { get; set; }

        [IniField("EMAIL_SETTINGS", 0, "EML_SortKey")]
        public int EmailSortKey { get; set; }

        /// <summary>
        /// The FILEFILTER_ switches mix defaults. Action and IncludeSuspect carry 1, while Enabled,
        /// ActiveList and both AutoAssign entries carry 0.
        /// </summary>
        [IniField("FILEFILTER_SETTINGS", 1, "FILEFILTER_Action")]
        public int FileFilterAction { get; set; }

        [IniField("FILEFILTER_SETTINGS", 0, "FILEFILTER_ActiveList")]
        public int FileFilterActiveList { get; set; }

        [IniField("FILEFILTER_SETTINGS", 0, "FILEFILTER_AutoAssignEmptyExt")]
        public int FileFilterAutoAssignEmptyExt { get; set; }

        [IniField("FILEFILTER_SETTINGS", 0, "FILEFILTER_AutoAssignSuspect")]
        public int FileFilterAutoAssignSuspect { get; set; }

        /// <summary>
        /// The default database name is a string value held in FILEFILTER_SETTINGS.
        /// </summary>
        [IniField("FILEFILTER_SETTINGS", "IXVARO_FTM", "FILEFILTER_DefDB")]
        public string FileFilterDefDB { get; set; }

        [IniField("FILEFILTER_SETTINGS", 0, "FILEFILTER_Enabled")]
        public int FileFilterEnabled { get; set; }

        [IniField("FILEFILTER_SETTINGS", 1, "FILEFILTER_IncludeSuspect")]
        public int FileFilterIncludeSuspect { get; set; }

        /// <summary>
        /// The FTM_ keys sit in FILEFILTER_SETTINGS, not in a section of their own. Moving them
        /// would mean changing the section argument, not just the key.
        /// </summary>
        [IniField("FILEFILTER_SETTINGS", 0, "FTM_MigrationFLAG")]
        public int FTMMigrationFlag { get; set; }

        /// <summary>
        /// The password is a string property like any other. The provider was built with an
        /// Encryptor, and how it treats this key on Load and Save is decided inside the provider.
        /// </summary>
        [IniField("FILEFILTER_SETTINGS", "", "FTM_Password")]
        public string FTMPassword { get; set; }

        [IniField("FILEFILTER_SETTINGS", "", "FTM_Server")]
        public string FTMServer { get; set; }

        /// <summary>
        /// FTMSspi and NistSspi are int switches. The server, username and password strings sit
        /// beside them in the same section.
        /// </summary>
        [IniField("FILEFILTER_SETTINGS", 0, "FTM_Sspi")]
        public int FTMSspi { get; set; }

        [IniField("FILEFILTER_SETTINGS", "", "FTM_Username")]
        public string FTMUsername { get; set; }

        [IniField("GENERAL_SETTINGS", 1, "GENERAL_AddFolderWithStoreScan")]
        public int GeneralAddFolderWithStoreScan { get; set; }

        [IniField("GENERAL_SETTINGS", 1, "GENERAL_AutoRecurseDragDrop")]
        public int GeneralAutoRecurseDragDrop { get; set; }

        [IniField("GENERAL_SETTINGS", 1, "GENERAL_AutoUniqueSourceNames")]
        public int GeneralAutoUniqueSourceNames { get; set; }

        [IniField("GENERAL_SETTINGS", 1, "GENERAL_ExcludeMailstoreAsEdoc")]
        public int GeneralExcludeMailstoreAsEdoc { get; set; }

        [IniField("GENERAL_SETTINGS", 0, "GENERAL_ExcludeNonMailNSFHash")]
        public int GeneralExcludeNonMailNSFHash { get; set; }

        [IniField("GENERAL_SETTINGS", 0, "GENERAL_ExcludeZeroLengthFiles")]
        public int GeneralExcludeZeroLengthFiles { get; set; }

        [IniField("GENERAL_SETTINGS", 1, "GENERAL_HashOutlookNonEmails")]
        public int GeneralHashOutlookNonEmails { get; set; }

        /// <summary>
        /// Numeric codes kept as one semicolon-joined string, not an int array. Adding a code means
        /// editing the string.
        /// </summary>
        [IniField("GENERAL_SETTINGS", "239;251;302;303;305;306;313;319;320;321;340", "GENERAL_ImageTypes")]
        public string GeneralImageTypes { get; set; }

        [IniField("GENERAL_SETTINGS", 1, "GENERAL_IncludeBOM")]
        public int GeneralIncludeBOM { get; set; }

        /// <summary>
        /// A compound text value with a colon and a pipe, stored as is. This class does not split
        /// it.
        /// </summary>
        [IniField("GENERAL_SETTINGS", "O:|0", "GENERAL_LastInvitation")]
        public string GeneralLastInvitation { get; set; }

        [IniField("GENERAL_SETTINGS", "", "GENERAL_LibVersion")]
        public string GeneralLibVersion { get; set; }

        [IniField("GENERAL_SETTINGS", 0, "GENERAL_OverrideSystemTimeZone")]
        public int GeneralOverrideSystemTimeZone { get; set; }

        /// <summary>
        /// In a regular C# literal "\\" is one backslash, so the value held is the relative path
        /// .\edloader.pwdfile.txt. OleConfig follows the same pattern.
        /// </summary>
        [IniField("GENERAL_SETTINGS", ".\\edloader.pwdfile.txt", "GENERAL_PasswordFile")]
        public string GeneralPasswordFile { get; set; }

        [IniField("GENERAL_SETTINGS", 31, "GENERAL_ReprocessItem")]
        public int GeneralReprocessItem { get; set; }

        [IniField("GENERAL_SETTINGS", 1, "GENERAL_ScanArchivesForStores")]
        public int GeneralScanArchivesForStores { get; set; }

        [IniField("GENERAL_SETTINGS", 1, "GENERAL_ScanForMailstores")]
        public int GeneralScanForMailstores { get; set; }

        /// <summary>
        /// Stored as a raw template. Nothing in this class replaces the bracketed [&amp;SESSION_ID]
        /// and [&amp;CASENAME] tokens.
        /// </summary>
        [IniField("GENERAL_SETTINGS", "Session [&SESSION_ID] on [&CASENAME]", "GENERAL_SessionLabel")]
        public string GeneralSessionLabel { get; set; }

        [IniField("GENERAL_SETTINGS", 0, "GENERAL_SettingLock")]
        public int GeneralSettingLock { get; set; }

        [IniField("GENERAL_SETTINGS", 0, "GENERAL_SharedBatchEnabled")]
        public int GeneralSharedBatchEnabled { get; set; }

        /// <summary>
        /// GeneralSystemTimeZoneName and GeneralTimeZone are strings, while
        /// GeneralOverrideSystemTimeZone is an int switch. The three are separate keys in
        /// GENERAL_SETTINGS.
        /// </summary>
        [IniField("GENERAL_SETTINGS", "", "GENERAL_SystemTimeZoneName")]
        public string GeneralSystemTimeZoneName { get; set; }

        [IniField("GENERAL_SETTINGS", 1, "GENERAL_TiffStatusRule")]
        public int GeneralTiffStatusRule { get; set; }

        [IniField("GENERAL_SETTINGS", "", "GENERAL_TimeZone")]
        public string GeneralTimeZone { get; set; }

        /// <summary>
        /// LegacyX400Mode and PreserveX400Addresses live in EMAIL_SETTINGS but have no Email
        /// prefix. Alphabetical order places them far from the other EML_ properties.
        /// </summary>
        [IniField("EMAIL_SETTINGS", 0, "EML_LegacyX400Mode")]
        public int LegacyX400Mode { get; set; }

        /// <summary>
        /// Every METADATA_ switch carries 0 except LoadFilesystemTimeStamps, which carries 1.
        /// </summary>
        [IniField("METADATA_SETTINGS", 0, "METADATA_CaptureEXIF")]
        public int MetadataCaptureEXIF { get; set; }

        [IniField("METADATA_SETTINGS", 0, "METADATA_CaptureMSOffice")]
        public int MetadataCaptureMSOffice { get; set; }

        [IniField("METADATA_SETTINGS", 0, "METADATA_CapturePDF")]
        public int MetadataCapturePDF { get; set; }

        [IniField("METADATA_SETTINGS", 0, "METADATA_DetectComments")]
        public int MetadataDetectComments { get; set; }

        [IniField("METADATA_SETTINGS", 0, "METADATA_DetectHiddenRowCol")]
        public int MetadataDetectHiddenRowCol { get; set; }

        [IniField("METADATA_SETTINGS", 0, "METADATA_DetectHiddenSheet")]
        public int MetadataDetectHiddenSheet { get; set; }

        [IniField("METADATA_SETTINGS", 0, "METADATA_DetectHiddenSlides")]
        public int MetadataDetectHiddenSlides { get; set; }

        [IniField("METADATA_SETTINGS", 0, "METADATA_DetectSpeakerNotes")]
        public int MetadataDetectSpeakerNotes { get; set; }

        [IniField("METADATA_SETTINGS", 0, "METADATA_DetectTrackChanges")]
        public int MetadataDetectTrackChanges { get; set; }

        [IniField("METADATA_SETTINGS", 1, "METADATA_LoadFilesystemTimeStamps")]
        public int MetadataLoadFilesystemTimeStamps { get; set; }

        [IniField("METADATA_SETTINGS", 0, "METADATA_LoadNtfsProps")]
        public int MetadataLoadNtfsProps { get; set; }

        /// <summary>
        /// The NIST_ connection entries mirror the FTM_ ones: server, database, username and
        /// password strings plus an int Sspi switch.
        /// </summary>
        [IniField("NIST_SETTINGS", "", "NIST_Database")]
        public string NistDatabase { get; set; }

        [IniField("NIST_SETTINGS", 0, "NIST_Enabled")]
        public int NistEnabled { get; set; }

        [IniField("NIST_SETTINGS", "", "NIST_Password")]
        public string NistPassword { get; set; }

        [IniField("NIST_SETTINGS", "", "NIST_Server")]
        public string NistServer { get; set; }

        [IniField("NIST_SETTINGS", 0, "NIST_Sspi")]
        public int NistSspi { get; set; }

        [IniField("NIST_SETTINGS", "", "NIST_Username")]
        public string NistUsername { get; set; }

        [IniField("DEDUP_SETTINGS", 16383, "DEDUP_NotesContactHashFields")]
        public int NotesContactHashFields { get; set; }

        /// <summary>
        /// OleConfig holds a relative path to a separate config file. This class stores the path
        /// but does not open that file.
        /// </summary>
        [IniField("OLE_SETTINGS", 0, "OLE_CompoundDocExtractionMode")]
        public int OleCompoundDocExtractionMode { get; set; }

        [IniField("OLE_SETTINGS", ".\\CompoundDoc.config", "OLE_Config")]
        public string OleConfig { get; set; }

        [IniField("OLE_SETTINGS", 0, "OLE_Enabled")]
        public int OleEnabled { get; set; }

        [IniField("OLE_SETTINGS", 0, "OLE_IncludePDFPortfolioContainer")]
        public int OleIncludePDFPortfolioContainer { get; set; }

        /// <summary>
        /// The section is PATH_SETTINGS, while every key in it begins with PATHS_. The section and
        /// key texts differ by that one letter and must each be kept as written.
        /// </summary>
        [IniField("PATH_SETTINGS", 1, "PATHS_EnsureUniqueTarget")]
        public int PathEnsureUniqueTarget { get; set; }

        [IniField("PATH_SETTINGS", 1, "PATHS_FNSType")]
        public int PathFNSType { get; set; }

        [IniField("PATH_SETTINGS", 0, "PATHS_UseCatName")]
        public int PathUseCatName { get; set; }

        [IniField("PATH_SETTINGS", 1, "PATHS_UseSourceName")]
        public int PathUseSourceName { get; set; }

        [IniField("POSTLOAD_SETTINGS", 0, "POSTLOAD_DisplayResults")]
        public int PostloadDisplayResults { get; set; }

        [IniField("POSTLOAD_SETTINGS", 1, "POSTLOAD_FulltextIndex")]
        public int PostloadFulltextIndex { get; set; }

        /// <summary>
        /// An int with no unit given here. The attribute carries 600.
        /// </summary>
        [IniField("POSTLOAD_SETTINGS", 600, "POSTLOAD_ResultsTimeout")]
        public int PostloadResultsTimeout { get; set; }

        [IniField("POSTLOAD_SETTINGS", 0, "POSTLOAD_RunTiffing")]
        public int PostloadRunTiffing { get; set; }

        [IniField("EMAIL_SETTINGS", 1, "EML_PreserveX400Addresses")]
        public int PreserveX400Addresses { get; set; }

        /// <summary>
        /// As with paths, the section is REPORT_SETTINGS while its keys begin with REPORTS_.
        /// </summary>
        [IniField("REPORT_SETTINGS", 0, "REPORTS_EnableWaterMark")]
        public int ReportEnableWaterMark { get; set; }

        [IniField("REPORT_SETTINGS", "", "REPORTS_WaterMarkPath")]
        public string ReportWaterMarkPath { get; set; }

        /// <summary>
        /// Scope shares DEDUP_SETTINGS with Action and ActiveHash and also lacks the Dedup prefix.
        /// </summary>
        [IniField("DEDUP_SETTINGS", 0, "DEDUP_Scope")]
        public int Scope { get; set; }

        [IniField("TEXTX_SETTINGS", 0, "TEXTX_BinaryScan")]
        public int TextxBinaryScan { get; set; }

        [IniField("TEXTX_SETTINGS", 1, "TEXTX_Enabled")]
        public int TextxEnabled { get; set; }

        /// <summary>
        /// Like GeneralImageTypes, this is a semicolon-joined list of numeric codes kept as one
        /// string.
        /// </summary>
        [IniField("TEXTX_SETTINGS", "204;207;244;249;266;243;264;275;263;223;245", "TEXTX_Exclusions")]
        public string TextxExclusions { get; set; }

        [IniField("TEXTX_SETTINGS", 0, "TEXTX_HiddenText")]
        public int TextxHiddenText { get; set; }

        [IniField("TEXTX_SETTINGS", 0, "TEXTX_IncludeMetadata")]
        public int TextxIncludeMetadata { get; set; }

        /// <summary>
        /// The LangID group are all ints: the switch carries 0, block size 2, filter-common 1,
        /// return limit 5 and size limit 0.
        /// </summary>
        [IniField("TEXTX_SETTINGS", 0, "TEXTX_LangID")]
        public int TextxLangID { get; set; }

        [IniField("TEXTX_SETTINGS", 2, "TEXTX_LangID_BlockSize")]
        public int TextxLangIDBlockSize { get; set; }

        [IniField("TEXTX_SETTINGS", 1, "TEXTX_LangID_FilterCommon")]
        public int TextxLangIDFilterCommon { get; set; }

        [IniField("TEXTX_SETTINGS", 5, "TEXTX_LangID_ReturnLimit")]
        public int TextxLangIDReturnLimit { get; set; }

        [IniField("TEXTX_SETTINGS", 0, "TEXTX_LangID_SizeLimit")]
        public int TextxLangIDSizeLimit { get; set; }

        /// <summary>
        /// A string carrying "UTF". Any check of the allowed formats happens outside this class.
        /// </summary>
        [IniField("TEXTX_SETTINGS", "UTF", "TEXTX_OutputFormat")]
        public string TextxOutputFormat { get; set; }

        [IniField("TEXTX_SETTINGS", 1, "TEXTX_ValidateText")]
        public int TextxValidateText { get; set; }
        #endregion

        #region SectionMetaData
        /// <summary>
        /// These constants spell the same key texts that the IniField attributes above carry. For
        /// example, AdvEmail_DateRangeCriteriaANDOR_Name equals the key on
        /// AdvEmailDateRangeCriteriaANDOR. A key renamed in only one of the two places would leave
        /// them out of step.
        /// </summary>
        private const string AdvEmail_DateRangeCriteriaANDOR_Name = "EXCLUDE_EML_DateRangeCriteriaANDOR";
        private const string AdvEmail_DateRangeCriteriaText1_Name = "EXCLUDE_EML_DateRangeCriteriaText1";
        private const string AdvEmail_DateRangeCriteriaText2_Name = "EXCLUDE_EML_DateRangeCriteriaText2";
        private const string AdvEmail_DateRangeCriteriaValue1_Name = "EXCLUDE_EML_DateRangeCriteriaValue1";
        private const string AdvEmail_DateRangeCriteriaValue2_Name = "EXCLUDE_EML_DateRangeCriteriaValue2";
        private const string AdvEmail_EnableDateRangeCriteria_Name = "EXCLUDE_EML_EnableDateRangeCriteria";
        /// <summary>
        /// Section-name constants sit among the key constants by alphabetical order.
        /// AdvEmail_Section_Name holds the ADVANCED_EMAIL_SETTINGS text used by the six
        /// EXCLUDE_EML_ properties.
        /// </summary>
        private const string AdvEmail_Section_Name = "ADVANCED_EMAIL_SETTINGS";
        private const string Archive_ArcAsAttach_Name = "ARC_ArcAsAttach";
        private const string Archive_Enabled_Name = "ARC_Enabled";
        private const string Archive_FilenameSep_Name = "ARC_FilenameSep";
        private const string Archive_IgnoreExtensions_Name = "ARC_IgnoreExtensions";
        private const string Archive_IncArcSource_Name = "ARC_IncArcSource";
        private const string Archive_IncEmbeddedArcSource_Name = "ARC_IncEmbeddedArcSource";
        private const string Archive_NestFilenames_Name = "ARC_NestFilenames";
        private const string Archive_Section_Name = "ARCHIVE_SETTINGS";
        private const string Dedup_Action_Name = "DEDUP_Action";
        private const string Dedup_ActiveHash_Name = "DEDUP_ActiveHash";
        private const string Dedup_CalendarHashFields_Name = "DEDUP_CalendarHashFields";
        private const string Dedup_EmailHashFields_Name = "DEDUP_EMailHashFields";
        private const string Dedup_Enabled_Name = "DEDUP_Enabled";
        private const string Dedup_NotesContactsHashFields_Name = "DEDUP_NotesContactHashFields";
        private const string Dedup_Scope_Name = "DEDUP_Scope";
        private const string Dedup_Section_Name = "DEDUP_SETTINGS";
        private const string Docid_AttachPad_Name = "DOCID_Attach_Pad";
        private const string Docid_InvIDPad_Name = "DOCID_InvID_Pad";
        private const string Docid_Prefix_Name = "DOCID_Prefix";
        private const string Docid_Section_Name = "DOCID_SETTINGS";
        private const string Docid_Separator_Name = "DOCID_Separator";
        private const string Docid_SessionIDPad_Name = "DOCID_SessionID_Pad";
        private const string Docid_Value_Name = "DOCID_Value";
        private const string Email_ExtractAttachments_Name = "EML_ExtractAttachments";
        private const string Email_GMT_Name = "EML_GMT";
        private const string Email_IgnoreExtensions_Name = "EML_IgnoreExtensions";
        private const string Email_LegacyX400Mode_Name = "EML_LegacyX400Mode";
        private const string Email_LotusExcludeMimeBodyAttachments_Name = "EML_LotusExcludeMimeBodyAttachments";
        private const string Email_LotusExtractRTFImage_Name = "EML_LotusExtractRTFImage";
        private const string Email_LotusRTFWarning_Name = "EML_LotusRTFWarning";
        private const string Email_MimeStrictMode_Name = "EML_MimeStrictMode";
        private const string Email_MimeVerificationSearchDepthKb_Name = "EML_MimeVerificationSearchDepthKb";
        private const string Email_Msg_ExtensionOverride_Name = "EML_Msg_ExtensionOverride";
        private const string Email_MSGFormat_Name = "EML_MSGFormat";
        private const string Email_MSGFormatEx_Name = "EML_MSGFormatEx";
        private const string Email_MsgVerificationStoragePattern_Name = "EML_MsgVerificationStoragePattern";
        private const string Email_OutlookFolderTypes_Name = "EML_OutlookFolderTypes";
        private const string Email_PreserveX400Addresses_Name = "EML_PreserveX400Addresses";
        private const string Email_RemoveIndents_Name = "EML_RemoveIndents";
        private const string Email_Rfc822_ExtensionOverride_Name = "EML_Rfc822_ExtensionOverride";
        private const string Email_Section_Name = "EMAIL_SETTINGS";
        private const string Email_SMTPHeaders_Name = "EML_SMTPHeaders";
        private const string Email_SortDirection_Name = "EML_SortDirection";
        private const string Email_SortKey_Name = "EML_SortKey";
        private const string Filefilter_Action_Name = "FILEFILTER_Action";
        private const string Filefilter_ActiveList_Name = "FILEFILTER_ActiveList";
        private const string Filefilter_AutoAssignEmptyExt_Name = "FILEFILTER_AutoAssignEmptyExt";
        private const string Filefilter_AutoAssignSuspect_Name = "FILEFILTER_AutoAssignSuspect";
        private const string Filefilter_DefDB_Name = "FILEFILTER_DefDB";
        private const string Filefilter_Enabled_Name = "FILEFILTER_Enabled";
        /// <summary>
        /// The Filefilter_FTM constants keep their FTM_ key texts, matching the attributes that
        /// place those keys in FILEFILTER_SETTINGS.
        /// </summary>
        private const string Filefilter_FTMMigrationFLAG_Name = "FTM_MigrationFLAG";
        private const string Filefilter_FTMPassword_Name = "FTM_Password";
        private const string Filefilter_FTMServer_Name = "FTM_Server";
        private const string Filefilter_FTMSspi_Name = "FTM_Sspi";
        private const string Filefilter_FTMUsername_Name = "FTM_Username";
        private const string Filefilter_IncludeSuspect_Name = "FILEFILTER_IncludeSuspect";
        private const string Filefilter_Section_Name = "FILEFILTER_SETTINGS";
        private const string General_AddFolderWithStoreScan_Name = "GENERAL_AddFolderWithStoreScan";
        private const string General_AutoRecurseDragDrop_Name = "GENERAL_AutoRecurseDragDrop";
        private const string General_AutoUniqueSourceNames_Name = "GENERAL_AutoUniqueSourceNames";
        private const string General_ExcludeMailstoreAsEdoc_Name = "GENERAL_ExcludeMailstoreAsEdoc";
        private const string General_ExcludeNonMailNSFHash_Name = "GENERAL_ExcludeNonMailNSFHash";
        private const string General_ExcludeZeroLengthFiles_Name = "GENERAL_ExcludeZeroLengthFiles";
        private const string General_HashOutlookNonEmails_Name = "GENERAL_HashOutlookNonEmails";
        private const string General_ImageTypes_Name = "GENERAL_ImageTypes";
        private const string General_IncludeBOM_Name = "GENERAL_IncludeBOM";
        private const string General_LastInvitation_Name = "GENERAL_LastInvitation";
        private const string General_LibVersion_Name = "GENERAL_LibVersion";
        private const string General_OverrideSystemTimeZone_Name = "GENERAL_OverrideSystemTimeZone";
        private const string General_PasswordFile_Name = "GENERAL_PasswordFile";
        private const string General_ReprocessItem_Name = "GENERAL_ReprocessItem";
        private const string General_ScanArchivesForStores_Name = "GENERAL_ScanArchivesForStores";
        private const string General_ScanForMailstores_Name = "GENERAL_ScanForMailstores";
        private const string General_Section_Name = "GENERAL_SETTINGS";
        private const string General_SessionLabel_Name = "GENERAL_SessionLabel";
        private const string General_SettingLock_Name = "GENERAL_SettingLock";
        private const string General_SharedBatchEnabled_Name = "GENERAL_SharedBatchEnabled";
        private const string General_SystemTimeZoneName_Name = "GENERAL_SystemTimeZoneName";
        private const string General_TiffStatusRule_Name = "GENERAL_TiffStatusRule";
        private const string General_TimeZone_Name = "GENERAL_TimeZone";
        private const string Metadata_CaptureEXIF_Name = "METADATA_CaptureEXIF";
        private const string Metadata_CaptureMSOffice_Name = "METADATA_CaptureMSOffice";
        private const string Metadata_CapturePDF_Name = "METADATA_CapturePDF";
        private const string Metadata_DetectComments_Name = "METADATA_DetectComments";
        private const string Metadata_DetectHiddenRowCol_Name = "METADATA_DetectHiddenRowCol";
        private const string Metadata_DetectHiddenSheet_Name = "METADATA_DetectHiddenSheet";
        private const string Metadata_DetectHiddenSlides_Name = "METADATA_DetectHiddenSlides";
        private const string Metadata_DetectSpeakerNotes_Name = "METADATA_DetectSpeakerNotes";
        private const string Metadata_DetectTrackChanges_Name = "METADATA_DetectTrackChanges";
        private const string Metadata_LoadFilesystemTimeStamps_Name = "METADATA_LoadFilesystemTimeStamps";
        private const string Metadata_LoadNtfsProps_Name = "METADATA_LoadNtfsProps";
        private const string Metadata_Section_Name = "METADATA_SETTINGS";
        private const string Nist_Database_Name = "NIST_Database";
        /// <summary>
        /// Nist_DenistAction_Name holds DENIST_Action, the one key in NIST_SETTINGS without the
        /// NIST_ prefix.
        /// </summary>
        private const string Nist_DenistAction_Name = "DENIST_Action";
        private const string Nist_Enabled_Name = "NIST_Enabled";
        private const string Nist_Password_Name = "NIST_Password";
        private const string Nist_Section_Name = "NIST_SETTINGS";
        private const string Nist_Server_Name = "NIST_Server";
        private const string Nist_Sspi_Name = "NIST_Sspi";
        private const string Nist_Username_Name = "NIST_Username";
        private const string Ole_CompoundDocExtractionMode_Name = "OLE_CompoundDocExtractionMode";
        private const string Ole_Config_Name = "OLE_Config";
        private const string Ole_Enabled_Name = "OLE_Enabled";
        private const string Ole_IncludePDFPortfolioContainer_Name = "OLE_IncludePDFPortfolioContainer";
        private const string Ole_Section_Name = "OLE_SETTINGS";
        private const string Path_EnsureUniqueTarget_Name = "PATHS_EnsureUniqueTarget";
        private const string Path_FNSType_Name = "PATHS_FNSType";
        /// <summary>
        /// Path_Section_Name holds PATH_SETTINGS while the Path key constants hold PATHS_ texts,
        /// matching the attributes.
        /// </summary>
        private const string Path_Section_Name = "PATH_SETTINGS";
        private const string Path_UseCatName_Name = "PATHS_UseCatName";
        private const string Path_UseSourceName_Name = "PATHS_UseSourceName";
        private const string Postload_DisplayResults_Name = "POSTLOAD_DisplayResults";
        private const string Postload_FulltextIndex_Name = "POSTLOAD_FulltextIndex";
        private const string Postload_ResultsTimeout_Name = "POSTLOAD_ResultsTimeout";
        private const string Postload_RunTiffing_Name = "POSTLOAD_RunTiffing";
        private const string Postload_Section_Name = "POSTLOAD_SETTINGS";
        private const string Report_EnableWaterMark_Name = "REPORTS_EnableWaterMark";
        private const string Report_Section_Name = "REPORT_SETTINGS";
        private const string Report_WaterMarkPath_Name = "REPORTS_WaterMarkPath";
        private const string Textx_BinaryScan_Name = "TEXTX_BinaryScan";
        private const string Textx_Enabled_Name = "TEXTX_Enabled";
        private const string Textx_Exclusions_Name = "TEXTX_Exclusions";
        private const string Textx_HiddenText_Name = "TEXTX_HiddenText";
        private const string Textx_IncludeMetadata_Name = "TEXTX_IncludeMetadata";
        private const string Textx_LangID_FilterCommon_Name = "TEXTX_LangID_FilterCommon";
        private const string Textx_LangID_Name = "TEXTX_LangID";
        private const string Textx_LangIDBlockSize_Name = "TEXTX_LangID_BlockSize";
        private const string Textx_LangIDReturnLimit_Name = "TEXTX_LangID_ReturnLimit";
        private const string Textx_LangIDSizeLimit_Name = "TEXTX_LangID_SizeLimit";
        private const string Textx_OutputFormat_Name = "TEXTX_OutputFormat";
        private const string Textx_Section_Name = "TEXTX_SETTINGS";
        private const string Textx_ValidateText_Name = "TEXTX_ValidateText";

        #endregion

        /// <summary>
        /// A convenience overload that builds a new FileConfigurationFactory for each call and
        /// delegates to the two-argument Create.
        /// </summary>
        public static IEDLSettings Create(string path)
        {
            return Create(path, new FileConfigurationFactory());
        }

        /// <summary>
        /// Lets the caller supply the factory, and thereby the provider it returns. The result is
        /// typed as IEDLSettings, so callers work through the interface, not the internal class.
        /// </summary>
        public static IEDLSettings Create(string path, IFileConfigurationFactory fileConfigurationFactory)
        {
            // The constructor runs Load, so this call reads the file before returning. Any failure
            // there surfaces from Create.
            return new EDLSettings(path, fileConfigurationFactory);
        }

        /// <summary>
        /// Writes through the provider made at creation, so the values go back to the original
        /// path. Load is not repeated here, and changes made to the file by others since creation
        /// are not merged in.
        /// </summary>
        public void Save()
        {
            configurationProvider.Save();
        }
    }
}
