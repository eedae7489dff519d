/*
 * Declares the read-write settings that EDL conversion code in this assembly works with, on top of
 * whatever it inherits from IConfigurationSettingsContainer. Every member is a property with both
 * a getter and a setter, typed either int or string. The interface itself holds no default values,
 * no validation and no required order of access. Any such rules belong to the implementing class
 * and to the code that reads the values. Because the interface is internal, only code inside this
 * assembly can depend on it.
 */
namespace Ixvaro.EdaIntegration.EDLConversion
{
    using System;
    using VELMELIA.GenUtils.Configuration;

    /// <summary>
    /// IEDL Settings
    /// </summary>
    internal interface IEDLSettings : IConfigurationSettingsContainer
    {
        #region Properties

        /// <summary>
        /// Numeric settings here are plain int rather than enum or bool, so the compiler accepts
        /// any int value. Which values are meaningful, and whether zero means off, is decided by
        /// the code that reads them, not by this declaration.
        /// </summary>
        int Action
        {
            get;
            // The setter, present on every member, lets any holder of the interface overwrite the
            // value. The interface does not say whether a change is written back through the
            // inherited container members.
            set;
        }

        int ActiveHash
        {
            get;
            set;
        }

        /// <summary>
        /// The date-range settings come as two numbered sets, Text1 with Value1 and Text2 with
        /// Value2, next to the ANDOR int and the enable int. The Text members are int while the
        /// Value members are string. Any conversion of the Value text into another type therefore
        /// happens in the consumer, which must cope with text that does not convert.
        /// </summary>
        int AdvEmailDateRangeCriteriaANDOR
        {
            get;
            set;
        }

        int AdvEmailDateRangeCriteriaText1
        {
            get;
            set;
        }

        int AdvEmailDateRangeCriteriaText2
        {
            get;
            set;
        }

        string AdvEmailDateRangeCriteriaValue1
        {
            get;
            set;
        }

        string AdvEmailDateRangeCriteriaValue2
        {
            get;
            set;
        }

        int AdvEmailEnableDateRangeCriteria
        {
            get;
            set;
        }

        int ArchiveArcAsAttach
        {
            get;
            set;
        }

        int ArchiveEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// ArchiveFilenameSep and ArchiveIgnoreExtensions are strings, so whatever they hold is
        /// carried as raw text. The interface fixes no delimiter or format, and it does not rule
        /// out null or empty values.
        /// </summary>
        string ArchiveFilenameSep
        {
            get;
            set;
        }

        string ArchiveIgnoreExtensions
        {
            get;
            set;
        }

        int ArchiveIncArcSource
        {
            get;
            set;
        }

        int ArchiveIncEmbeddedArcSource
        {
            get;
            set;
        }

        int ArchiveNestFilenames
        {
            get;
            set;
        }

        int CalendarHashFields
        {
            get;
            set;
        }

        int DedupEnabled
        {
            get;
            set;
        }

        int DenistAction
        {
            get;
            set;
        }

        /// <summary>
        /// All six Docid members are string, including the three Pad members, so none of them is
        /// typed as a number. Any numeric use needs a conversion by the consumer, and that
        /// conversion must handle text that does not parse.
        /// </summary>
        string DocidAttachPad
        {
            get;
            set;
        }

        string DocidInvIDPad
        {
            get;
            set;
        }

        string DocidPrefix
        {
            get;
            set;
        }

        string DocidSeparator
        {
            get;
            set;
        }

        string DocidSessionIDPad
        {
            get;
            set;
        }

        string DocidValue
        {
            get;
            set;
        }

        int EmailExtractAttachments
        {
            get;
            set;
        }

        int EmailGMT
        {
            get;
            set;
        }

        int EmailHashFields
        {
            get;
            set;
        }

        string EmailIgnoreExtensions
        {
            get;
            set;
        }

        int EmailLotusExcludeMimeBodyAttachments
        {
            get;
            set;
        }

        int EmailLotusExtractRTFImage
        {
            get;
            set;
        }

        int EmailLotusRTFWarning
        {
            get;
            set;
        }

        /// <summary>
        /// EmailMimeStrictMode is a string, although most Email members next to it are int. Its
        /// accepted values are open text that the consumer must match exactly.
        /// </summary>
        string EmailMimeStrictMode
        {
            get;
            set;
        }

        int EmailMimeVerificationSearchDepthKb
        {
            get;
            set;
        }

        string EmailMsgExtensionOverride
        {
            get;
            set;
        }

        /// <summary>
        /// EmailMSGFormat and EmailMSGFormatEx are two separate ints, and the interface does not
        /// relate them. Code that reads one cannot assume the other was set to match.
        /// </summary>
        int EmailMSGFormat
        {
            get;
            set;
        }

        int EmailMSGFormatEx
        {
            get;
            set;
        }

        string EmailMsgVerificationStoragePattern
        {
            get;
            set;
        }

        int EmailOutlookFolderTypes
        {
            get;
            set;
        }

        int EmailRemoveIndents
        {
            get;
            set;
        }

        string EmailRfc822ExtensionOverride
        {
            get;
            set;
        }

        int EmailSMTPHeaders
        {
            get;
            set;
        }

        int EmailSortDirection
        {
            get;
            set;
        }

        int EmailSortKey
        {
            get;
            set;
        }

        int FileFilterAction
        {
            get;
            set;
        }

        int FileFilterActiveList
        {
            get;
            set;
        }

        int FileFilterAutoAssignEmptyExt
        {
            get;
            set;
        }

        int FileFilterAutoAssignSuspect
        {
            get;
            set;
        }

        string FileFilterDefDB
        {
            get;
            set;
        }

        int FileFilterEnabled
        {
            get;
            set;
        }

        int FileFilterIncludeSuspect
        {
            get;
            set;
        }

        int FTMMigrationFlag
        {
            get;
            set;
        }

        /// <summary>
        /// FTMPassword is a plain readable and writable string, so any code holding an IEDLSettings
        /// reference can get the stored text. It sits beside FTMServer, FTMUsername and the FTMSspi
        /// int. The interface sets no rule about which of these must be filled in together.
        /// </summary>
        string FTMPassword
        {
            get;
            set;
        }

        string FTMServer
        {
            get;
            set;
        }

        int FTMSspi
        {
            get;
            set;
        }

        string FTMUsername
        {
            get;
            set;
        }

        int GeneralAddFolderWithStoreScan
        {
            get;
            set;
        }

        int GeneralAutoRecurseDragDrop
        {
            get;
            set;
        }

        int GeneralAutoUniqueSourceNames
        {
            get;
            set;
        }

        int GeneralExcludeMailstoreAsEdoc
        {
            get;
            set;
        }

        int GeneralExcludeNonMailNSFHash
        {
            get;
            set;
        }

        int GeneralExcludeZeroLengthFiles
        {
            get;
            set;
        }

        int GeneralHashOutlookNonEmails
        {
            get;
            set;
        }

        string GeneralImageTypes
        {
            get;
            set;
        }

        int GeneralIncludeBOM
        {
            get;
            set;
        }

        string GeneralLastInvitation
        {
            get;
            set;
        }

        /// <summary>
        /// GeneralLibVersion is held as a string, so any comparison between versions must be done
        /// on the text or after parsing it.
        /// </summary>
        string GeneralLibVersion
        {
            get;
            set;
        }

        int GeneralOverrideSystemTimeZone
        {
            get;
            set;
        }

        string GeneralPasswordFile
        {
            get;
            set;
        }

        int GeneralReprocessItem
        {
            get;
            set;
        }

        int GeneralScanArchivesForStores
        {
            get;
            set;
        }

        int GeneralScanForMailstores
        {
            get;
            set;
        }

        string GeneralSessionLabel
        {
            get;
            set;
        }

        int GeneralSettingLock
        {
            get;
            set;
        }

        int GeneralSharedBatchEnabled
        {
            get;
            set;
        }

        string GeneralSystemTimeZoneName
        {
            get;
            set;
        }

        int GeneralTiffStatusRule
        {
            get;
            set;
        }

        string GeneralTimeZone
        {
            get;
            set;
        }

        int LegacyX400Mode
        {
            get;
            set;
        }

        int MetadataCaptureEXIF
        {
            get;
            set;
        }

        int MetadataCaptureMSOffice
        {
            get;
            set;
        }

        int MetadataCapturePDF
        {
            get;
            set;
        }

        int MetadataDetectComments
        {
            get;
            set;
        }

        int MetadataDetectHiddenRowCol
        {
            get;
            set;
        }

        int MetadataDetectHiddenSheet
        {
            get;
            set;
        }

        int MetadataDetectHiddenSlides
        {
            get;
            set;
        }

        int MetadataDetectSpeakerNotes
        {
            get;
            set;
        }

        int MetadataDetectTrackChanges
        {
            get;
            set;
        }

        int MetadataLoadFilesystemTimeStamps
        {
            get;
            set;
        }

        int MetadataLoadNtfsProps
        {
            get;
            set;
        }

        /// <summary>
        /// The Nist members follow the same shape as the FTM group: server, username and password
        /// strings plus an Sspi int, with an extra database string and a NistEnabled int. As with
        /// FTM, nothing here ties them together, so a consumer must handle any subset being empty
        /// or null.
        /// </summary>
        string NistDatabase
        {
            get;
            set;
        }

        int NistEnabled
        {
            get;
            set;
        }

        string NistPassword
        {
            get;
            set;
        }

        string NistServer
        {
            get;
            set;
        }

        int NistSspi
        {
            get;
            set;
        }

        string NistUsername
        {
            get;
            set;
        }

        int NotesContactHashFields
        {
            get;
            set;
        }

        int OleCompoundDocExtractionMode
        {
            get;
            set;
        }

        string OleConfig
        {
            get;
            set;
        }

        int OleEnabled
        {
            get;
            set;
        }

        int OleIncludePDFPortfolioContainer
        {
            get;
            set;
        }

        int PathEnsureUniqueTarget
        {
            get;
            set;
        }

        int PathFNSType
        {
            get;
            set;
        }

        int PathUseCatName
        {
            get;
            set;
        }

        int PathUseSourceName
        {
            get;
            set;
        }

        int PostloadDisplayResults
        {
            get;
            set;
        }

        int PostloadFulltextIndex
        {
            get;
            set;
        }

        /// <summary>
        /// PostloadResultsTimeout is an int with no unit stated in the declaration. The unit, and
        /// the meaning of zero or negative values, rest with the code that reads it.
        /// </summary>
        int PostloadResultsTimeout
        {
            get;
            set;
        }

        int PostloadRunTiffing
        {
            get;
            set;
        }

        int PreserveX400Addresses
        {
            get;
            set;
        }

        int ReportEnableWaterMark
        {
            get;
            set;
        }

        string ReportWaterMarkPath
        {
            get;
            set;
        }

        int Scope
        {
            get;
            set;
        }

        int TextxBinaryScan
        {
            get;
            set;
        }

        int TextxEnabled
        {
            get;
            set;
        }

        string TextxExclusions
        {
            get;
            set;
        }

        int TextxHiddenText
        {
            get;
            set;
        }

        int TextxIncludeMetadata
        {
            get;
            set;
        }

        /// <summary>
        /// The five TextxLangID members are all int. None has a declared lower bound, so zero and
        /// negative values pass through this interface unchanged and must be checked by the
        /// consumer.
        /// </summary>
        int TextxLangID
        {
            get;
            set;
        }

        int TextxLangIDBlockSize
        {
            get;
            set;
        }

        int TextxLangIDFilterCommon
        {
            get;
            set;
        }

        int TextxLangIDReturnLimit
        {
            get;
            set;
        }

        int TextxLangIDSizeLimit
        {
            get;
            set;
        }

        /// <summary>
        /// TextxOutputFormat is a string, unlike most Textx members, so its accepted values are
        /// open text that the consumer must compare against.
        /// </summary>
        string TextxOutputFormat
        {
            get;
            set;
        }

        int TextxValidateText
        {
            get; 
            set;
        }
        #endregion
    }
}
