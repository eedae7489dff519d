/*
 * Declares the enumerations a PST and MSG reader uses to name raw numeric values found in the
 * files: node ID types, B-tree parent kinds and directions, MAPI property identifiers, recipient
 * and recurrence types, property type categories and compound-file sector markers. Each member's
 * value is fixed, so a number read from disk can be cast straight to the matching enum, and a
 * value with no member still casts but prints as a number. Some members carry a
 * DescriptionAttribute whose text can be read through reflection to get an upper-case label.
 * PropertyIdentifier gives several names to one number, which matters for ToString, parsing and
 * switch statements.
 */
using System.ComponentModel;

namespace IXVARO.PstMsgProcessor
{
    /// <summary>
    /// Names the type of a node ID, with int as the base type. Values 0x00 through 0x13 are
    /// consecutive and 0x1f stands alone, so a cast of 0x14 to 0x1e gives an unnamed value whose
    /// ToString is the bare number and for which Enum.IsDefined returns false. Every member except
    /// None fits in five bits. The Description text on each member can be fetched through
    /// reflection, for example "NID_TYPE_NORMAL_FOLDER" for NormalFolder.
    /// </summary>
    public enum NidType
    {
        /// <summary>
        /// Zero is also default(NidType), so an unassigned field or a fresh array element reads as
        /// Hid rather than as None.
        /// </summary>
        [Description("NID_TYPE_HID")]
        Hid = 0x00,

        [Description("NID_TYPE_INTERNAL")]
        Internal = 0x01,

        [Description("NID_TYPE_NORMAL_FOLDER")]
        NormalFolder = 0x02,

        [Description("NID_TYPE_SEARCH_FOLDER")]
        SearchFolder = 0x03,

        [Description("NID_TYPE_NORMAL_MESSAGE")]
        NormalMessage = 0x04,

        [Description("NID_TYPE_ATTACHMENT")]
        Attachment = 0x05,

        [Description("NID_TYPE_SEARCH_UPDATE_QUEUE")]
        SearchUpdateQueue = 0x06,

        [Description("NID_TYPE_SEARCH_CRITERIA_OBJECT")]
        SearchCriteriaObject = 0x07,

        [Description("NID_TYPE_ASSOC_MESSAGE")]
        AssocMessage = 0x08,

        [Description("NID_TYPE_OLE_OBJECT_DATA")]
        OleObjectData = 0x09,

        [Description("NID_TYPE_CONTENTS_TABLE_INDEX")]
        ContentsTableIndex = 0x0a,

        [Description("NID_TYPE_RECEIVE_FOLDER_TABLE")]
        ReceiveFolderTable = 0x0b,

        [Description("NID_TYPE_OUTGOING_QUEUE_TABLE")]
        OutgoingQueueTable = 0x0c,

        [Description("NID_TYPE_HIERARCHY_TABLE")]
        HierarchyTable = 0x0d,

        [Description("NID_TYPE_CONTENTS_TABLE")]
        ContentsTable = 0x0e,

        [Description("NID_TYPE_ASSOC_CONTENTS_TABLE")]
        AssocContentsTable = 0x0f,

        [Description("NID_TYPE_SEARCH_CONTENTS_TABLE")]
        SearchContentsTable = 0x10,

        [Description("NID_TYPE_ATTACHMENT_TABLE")]
        AttachmentTable = 0x11,

        [Description("NID_TYPE_RECIPIENT_TABLE")]
        RecipientTable = 0x12,

        [Description("NID_TYPE_SEARCH_TABLE_INDEX")]
        SearchTableIndex = 0x13,

        /// <summary>
        /// 0x1f is the largest value five bits can hold, so Ltp closes the five-bit range.
        /// </summary>
        [Description("NID_TYPE_LTP")]
        Ltp = 0x1f,

        /// <summary>
        /// 0x7FFFFFFF equals int.MaxValue and lies far above the five-bit range, so it can never
        /// match a type taken from a real node ID; it must be assigned explicitly because the
        /// default value of the enum is Hid.
        /// </summary>
        [Description("none")]
        None = 0x7FFFFFFF
    }

    /// <summary>
    /// Four kinds of parent, numbered 0 to 3 with no gaps; with int as the base type,
    /// default(ParentType) is Page.
    /// </summary>
    public enum ParentType
    {
        Page = 0x00000000,

        SiBlock = 0x00000001,

        SlBlock = 0x00000002,

        XBlock = 0x00000003


    }

    /// <summary>
    /// Direction from a node to a related node, 0 to 3; None is the highest value, so
    /// default(ParentDirection) is LeftSibling, not None, and None has to be set explicitly to mean
    /// no relation.
    /// </summary>
    public enum ParentDirection
    {
        LeftSibling = 0,
        RightSibling = 1,
        Child = 2,
        None = 3

    }

    /// <summary>
    /// Identifiers for note properties, typed uint; all lie in 0x8b00 to 0x8b05, above every value
    /// in PropertyIdentifier, so they cannot be confused with it if the two are compared as
    /// numbers. 0x8b01 has no member.
    /// </summary>
    public enum NotePropertyIdentifier : uint
    {
        PidLidNoteColor = 0x00008b00,

        PidLidNoteWidth = 0x00008b02,

        PidLidNoteHeight = 0x00008b03,

        PidLidNoteX = 0x00008b04,

        PidLidNoteY = 0x00008b05,
    }

    /// <summary>
    /// Two identifiers at 0x800C and 0x9000; like the note and remote enums they sit at or above
    /// 0x8000, outside the range PropertyIdentifier covers.
    /// </summary>
    public enum PublicStringsPropertyIdentifier : uint
    {
        Keywords = 0x0000800C,

        PidLidCategories = 0x00009000
    }

    /// <summary>
    /// Recipient types typed uint, because 0x80000000 and 0xFFFFFFFF exceed int.MaxValue and would
    /// not compile as constants of an int-based enum. The low values 0 to 3 are plain kinds, while
    /// the two high members each set one bit, so a stored value can be a kind with a resend bit
    /// added.
    /// </summary>
    public enum RecipientType : uint
    {

        Originator = 0x00000000,

        To = 0x00000001,

        Cc = 0x00000002,

        Bcc = 0x00000003,

        /// <summary>
        /// A single high bit. Combined with To it gives 0x10000001, which matches no member, so
        /// ToString returns the number and Enum.IsDefined returns false; the kind is recovered by
        /// masking off the high bits, 0x10000001 &amp; 0xFF = 1, which is To.
        /// </summary>
        ResendRequired = 0x10000000,

        /// <summary>
        /// Only the top bit is set; it does not overlap ResendRequired, so both can be tested
        /// independently with a bitwise AND.
        /// </summary>
        ResendNotRequired = 0x80000000,

        /// <summary>
        /// Every bit is set, so a bitwise test such as (value &amp; ResendRequired) != 0 or HasFlag
        /// is also true for Unknown; compare Unknown by equality before testing flags.
        /// </summary>
        Unknown = 0xFFFFFFFF
    }

    /// <summary>
    /// Recurrence frequency with int as the base type; None is 0, so default(RecurrenceType)
    /// already means no recurrence.
    /// </summary>
    public enum RecurrenceType
    {

        None = 0,

        Daily = 1,

        Weekly = 2,

        Monthly = 3,

        Yearly = 4,
    }

    /// <summary>
    /// Two identifiers typed uint, 0x8f05 and 0x8f07; 0x8f06 has no member.
    /// </summary>
    public enum RemotePropertyIdentifier : uint
    {

        PidLidRemoteTransferSize = 0x8f05,

        PidLidRemoteAttachment = 0x8f07
    }

    /// <summary>
    /// The 16-bit identifier half of a MAPI property tag, with ushort as the base type. A full
    /// 32-bit tag keeps the identifier in its high 16 bits and the value type in its low 16, so the
    /// tag must be shifted right by 16 before the cast: tag 0x0037001F &gt;&gt; 16 = 0x0037, which
    /// is PidTagSubject. Casting the whole tag to ushort instead keeps the low half, 0x001F, which
    /// names a different member. Several members share a value, so ToString of such a value returns
    /// one of its names and which one is not guaranteed.
    /// </summary>
    public enum PropertyIdentifier : ushort
    {
        /// <summary>
        /// Zero is default(PropertyIdentifier), so an unread or unset identifier compares equal to
        /// PidTagNull.
        /// </summary>
        PidTagNull = 0x0000,

        PidTagAcknowledgementMode = 0x0001,

        PidTagAlternateRecipientAllowed = 0x0002,

        PidTagAuthorizingUsers = 0x0003,

        /// <summary>
        /// PidTagAutoForwardComment and PidTagAutoForwardCommentW both equal 0x0004; Enum.Parse
        /// accepts either name and both give the same value, but a switch cannot use both as case
        /// labels because the compiler rejects duplicate case values.
        /// </summary>
        PidTagAutoForwardComment = 0x0004,

        /// <summary>
        /// Same number as the previous member; the W name adds no distinct value, so a lookup by
        /// number cannot tell the two apart.
        /// </summary>
        PidTagAutoForwardCommentW = 0x0004,

        PidTagAutoForwarded = 0x0005,

        PidTagContentConfidentialityAlgorithmId = 0x0006,

        PidTagContentCorrelator = 0x0007,

        PidTagContentIdentifier = 0x0008,

        PidTagContentLength = 0x0009,

        PidTagContentReturnRequested = 0x000a,

        PidTagConversationKey = 0x000b,

        PidTagConversionEits = 0x000c,

        PidTagConversionWithLossProhibited = 0x000d,

        PidTagConvertedEits = 0x000e,

        PidTagDeferredDeliveryTime = 0x000f,

        PidTagDeliverTime = 0x0010,

        PidTagDiscardReason = 0x0011,

        PidTagDisclosureOfRecipients = 0x0012,

        PidTagDLExpansionHistory = 0x0013,

        PidTagDLExpansionProhibited = 0x0014,

        PidTagExpiryTime = 0x0015,

        PidTagImplicitConversionProhibited = 0x0016,

        PidTagImportance = 0x0017,

        PidTagIpmId = 0x0018,

        PidTagLatestDeliveryTime = 0x0019,

        /// <summary>
        /// 0x001a; a tag read as 0x001A001F shifts down to this identifier.
        /// </summary>
        PidTagMessageClass = 0x001a,

        PidTagMessageDeliveryId = 0x001b,

        /// <summary>
        /// 0x001c and 0x001d have no member, so those identifiers cast to an unnamed value that
        /// prints as a number.
        /// </summary>
        PidTagMessageSecurityLabel = 0x001e,

        PidTagObsoletedIpms = 0x001f,

        PidTagOriginallyIntendedRecipientName = 0x0020,

        PidTagOriginalEits = 0x0021,

        PidTagOriginatorCertificate = 0x0022,

        PidTagOriginatorDeliveryReportRequested = 0x0023,

        PidTagOriginatorReturnAddress = 0x0024,

        PidTagParentKey = 0x0025,

        PidTagPriority = 0x0026,

        PidTagOriginCheck = 0x0027,

        PidTagProofOfSubmissionRequested = 0x0028,

        PidTagReadReceiptRequested = 0x0029,

        PidTagReceiptTime = 0x002a,

        PidTagRecipientReassignmentProhibited = 0x002b,

        PidTagRedirectionHistory = 0x002c,

        PidTagRelatedIpms = 0x002d,

        PidTagOriginalSensitivity = 0x002e,

        PidTagLanguages = 0x002f,

        PidTagReplyTime = 0x0030,

        PidTagReportTag = 0x0031,

        PidTagReportTime = 0x0032,

        PidTagReturnedIpm = 0x0033,

        PidTagSecurity = 0x0034,

        PidTagIncompleteCopy = 0x0035,

        PidTagSensitivity = 0x0036,

        PidTagSubject = 0x0037,

        PidTagSubjectIpm = 0x0038,

        PidTagClientSubmitTime = 0x0039,

        PidTagReportName = 0x003a,

        PidTagSentRepresentingSearchKey = 0x003b,

        PidTagX400ContentType = 0x003c,

        PidTagSubjectPrefix = 0x003d,

        PidTagNonReceiptReason = 0x003e,

        PidTagReceivedByEntryId = 0x003f,

        PidTagReceivedByName = 0x0040,

        PidTagSentRepresentingEntryId = 0x0041,

        PidTagSentRepresentingName = 0x0042,

        PidTagRcvdRepresentingEntryId = 0x0043,

        PidTagRcvdRepresentingName = 0x0044,

        PidTagReportEntryId = 0x0045,

        PidTagReadReceiptEntryId = 0x0046,

        PidTagMessageSubmissionId = 0x0047,

        PidTagProviderSubmitTime = 0x0048,

        PidTagOriginalSubject = 0x0049,

        PidTagDiscVal = 0x004a,

        PidTagOrigMessageClass = 0x004b,

        PidTagOriginalAuthorEntryId = 0x004c,

        PidTagOriginalAuthorName = 0x004d,

        PidTagOriginalSubmitTime = 0x004e,

        PidTagReplyRecipientEntries = 0x004f,

        PidTagReplyRecipientNames = 0x0050,

        PidTagReceivedBySearchKey = 0x0051,

        PidTagRcvdRepresentingSearchKey = 0x0052,

        PidTagReadReceiptSearchKey = 0x0053,

        PidTagReportSearchKey = 0x0054,

        PidTagOriginalDeliveryTime = 0x0055,

        PidTagOriginalAuthorSearchKey = 0x0056,

        PidTagMessageToMe = 0x0057,

        PidTagMessageCcMe = 0x0058,

        PidTagMessageRecipMe = 0x0059,

        PidTagOriginalSenderName = 0x005a,

        PidTagOriginalSenderEntryId = 0x005b,

        PidTagOriginalSenderSearchKey = 0x005c,

        PidTagOriginalSentRepresentingName = 0x005d,

        PidTagOriginalSentRepresentingEntryId = 0x005e,

        PidTagOriginalSentRepresentingSearchKey = 0x005f,

        PidTagStartDate = 0x0060,

        PidTagEndDate = 0x0061,

        PidTagOwnerApptId = 0x0062,

        PidTagResponseRequested = 0x0063,

        PidTagSentRepresentingAddrType = 0x0064,

        PidTagSentRepresentingEmailAddress = 0x0065,

        PidTagOriginalSenderAddrType = 0x0066,

        PidTagOriginalSenderEmailAddress = 0x0067,

        PidTagOriginalSentRepresentingAddrType = 0x0068,

        PidTagOriginalSentRepresentingEmailAddress = 0x0069,

        /// <summary>
        /// The values jump from 0x0069 to 0x0070; 0x006a to 0x006f have no member.
        /// </summary>
        PidTagConversationTopic = 0x0070,

        PidTagConversationIndex = 0x0071,

        PidTagOriginalDisplayBcc = 0x0072,

        PidTagOriginalDisplayCc = 0x0073,

        PidTagOriginalDisplayTo = 0x0074,

        PidTagReceivedByAddrType = 0x0075,

        PidTagReceivedByEmailAddress = 0x0076,

        PidTagRcvdRepresentingAddrType = 0x0077,

        PidTagRcvdRepresentingEmailAddress = 0x0078,

        PidTagOriginalAuthorAddrType = 0x0079,

        PidTagOriginalAuthorEmailAddress = 0x007a,

        PidTagOriginallyIntendedRecipAddrType = 0x007b,

        PidTagOriginallyIntendedRecipEmailAddress = 0x007c,

        PidTagTransportMessageHeaders = 0x007d,

        PidTagDelegation = 0x007e,

        PidTagTnefCorrelationKey = 0x007f,

        /// <summary>
        /// The values jump from 0x007f to 0x0c01, so the enum is sparse and cannot be used as an
        /// index into a dense array.
        /// </summary>
        PidTagExplicitConversion = 0x0c01,

        PidTagIpmReturnRequested = 0x0c02,

        PidTagNdrReasonCode = 0x0c04,

        PidTagNdrDiagCode = 0x0c05,

        PidTagNonReceiptNotificationRequested = 0x0c06,

        PidTagDeliveryPoint = 0x0c07,

        PidTagOriginatorNonDeliveryReportRequested = 0x0c08,

        PidTagOriginatorRequestedAlternateRecipient = 0x0c09,

        PidTagPhysicalDeliveryBureauFaxDelivery = 0x0c0a,

        PidTagPhysicalDeliveryMode = 0x0c0b,

        PidTagPhysicalDeliveryReportRequest = 0x0c0c,

        PidTagPhysicalForwardingAddress = 0x0c0d,

        PidTagPhysicalForwardingAddressRequested = 0x0c0e,

        PidTagPhysicalForwardingProhibited = 0x0c0f,

        PidTagPhysicalRenditionAttributes = 0x0c10,

        PidTagProofOfDelivery = 0x0c11,

        PidTagProofOfDeliveryRequested = 0x0c12,

        PidTagRecipientCertificate = 0x0c13,

        PidTagRecipientNumberForAdvice = 0x0c14,

        PidTagRecipientType = 0x0c15,

        PidTagRegisteredMailType = 0x0c16,

        PidTagReplyRequested = 0x0c17,

        PidTagRequestedDeliveryMethod = 0x0c18,

        PidTagSenderEntryId = 0x0c19,

        PidTagSenderName = 0x0c1a,

        PidTagSupplementaryInfo = 0x0c1b,

        PidTagTypeOfMtsUser = 0x0c1c,

        PidTagSenderSearchKey = 0x0c1d,

        PidTagSenderAddrType = 0x0c1e,

        PidTagSenderEmailAddress = 0x0c1f,

        /// <summary>
        /// Start of the block at 0x0e00; the values between 0x0c1f and 0x0e00 have no member.
        /// </summary>
        PidTagCurrentVersion = 0x0e00,

        PidTagDeleteAfterSubmit = 0x0e01,

        PidTagDisplayBcc = 0x0e02,

        PidTagDisplayCc = 0x0e03,

        PidTagDisplayTo = 0x0e04,

        PidTagParentDisplay = 0x0e05,

        PidTagMessageDeliveryTime = 0x0e06,

        PidTagMessageFlags = 0x0e07,

        PidTagMessageSize = 0x0e08,

        PidTagParentEntryId = 0x0e09,

        PidTagSentMailEntryId = 0x0e0a,

        PidTagCorrelate = 0x0e0c,

        PidTagCorrelateMtsId = 0x0e0d,

        PidTagDiscreteValues = 0x0e0e,

        PidTagResponsibility = 0x0e0f,

        PidTagSpoolerStatus = 0x0e10,

        PidTagTransportStatus = 0x0e11,

        PidTagMessageRecipients = 0x0e12,

        PidTagMessageAttachments = 0x0e13,

        PidTagSubmitFlags = 0x0e14,

        PidTagRecipientStatus = 0x0e15,

        PidTagTransportKey = 0x0e16,

        PidTagMsgStatus = 0x0e17,

        PidTagMessageDownloadTime = 0x0e18,

        PidTagCreationVersion = 0x0e19,

        PidTagModifyVersion = 0x0e1a,

        PidTagHasAttach = 0x0e1b,

        PidTagBodyCrc = 0x0e1c,

        /// <summary>
        /// 0x0e1e and 0x0e1f are skipped, so the next value is 0x0e20.
        /// </summary>
        PidTagNormalizedSubject = 0x0e1d,

        PidTagAttachSize = 0x0e20,

        PidTagAttachmentNum = 0x0e21,

        PidTagPreprocess = 0x0e22,

        PidTagInternetArticleNumber = 0x0e23,

        PidTagOriginatingMtaCertificate = 0x0e25,

        PidTagProofOfSubmission = 0x0e26,

        PidTagNtSecurityDescriptor = 0x0e27,

        PidTagExchangeRemoteHeader = 0x0e2a,

        PidTagToDoItemFlags = 0x0e2b,

        PidTagReplItemid = 0x0e30,

        PidTagReplChangenum = 0x0e33,

        PidTagReplVersionHistory = 0x0e34,

        PidTagReplFlags = 0x0e38,

        PidTagReplCopiedfromVersionhistory = 0x0e3c,

        PidTagReplCopiedfromItemid = 0x0e3d,

        PidTagCreatorSid = 0x0e58,

        PifTagLastModifierSid = 0x0e59,

        PR_URLCompNameSet = 0x0E62,

        PidTagTrustSender = 0x0e79,

        PidTagAccess = 0x0ff4,

        PidTagRowType = 0x0ff5,

        PidTagInstanceKey = 0x0ff6,

        PidTagAccessLevel = 0x0ff7,

        PidTagMappingSignature = 0x0ff8,

        PidTagRecordKey = 0x0ff9,

        PidTagStoreRecordKey = 0x0ffa,

        PidTagStoreEntryId = 0x0ffb,

        PidTagIcon = 0x0ffd,

        PidTagMiniIcon = 0x0ffd,

        PidTagObjectType = 0x0ffe,

        PidTagEntryId = 0x0fff,

        /// <summary>
        /// 0x1000; for example a tag 0x1000001F shifts right by 16 to 0x1000 and maps here.
        /// </summary>
        PidTagBody = 0x1000,

        PidTagReportText = 0x1001,

        PidTagOriginatorAndDlExpansionHistory = 0x1002,

        PidTagDelegateFlags = 0x1003,

        PidTagReportingMtaCertificate = 0x1004,

        PidTagRtfSyncBodyCrc = 0x1006,

        PidTagRtfSyncBodyCount = 0x1007,

        PidTagRtfSyncBodyTag = 0x1008,

        PidTagRtfCompressed = 0x1009,

        PidTagRtfSyncPrefixCount = 0x1010,

        PidTagRtfSyncTrailingCount = 0x1011,

        PidTagOriginallyIntendedRecipEntryId = 0x1012,

        /// <summary>
        /// 0x1013; 0x1014 has no member.
        /// </summary>
        PidTagBodyHtml = 0x1013,

        PidTagBodyContentId = 0x1015,

        PidTagNativeBody = 0x1016,

        PidTagInternetMessageId = 0x1035,

        PidTagInReplyToId = 0x1042,

        PidTagListUnsubscribe = 0x1045,

        PidTagIconIndex = 0x1080,

        PidTagLastVerbExecuted = 0x1081,

        PidTagLastVerbExecutionTime = 0x1082,

        PidTagFlagStatus = 0x1090,

        PidTagFlagCompleteTime = 0x1091,

        PidTagFollowupIcon = 0x1095,

        PidTagItemTemporaryFlags = 0x1097,

        PidTagICalendarStartTime = 0x10c3,

        PidTagICalendarEndTime = 0x10c4,

        PidTagICalendarReminderNextTime = 0x10ca,

        PR_DISABLE_FULL_FIDELITY = 0x10F2,

        PidTagUrlComponentName = 0x10f3,

        PidTagAttributeHidden = 0x10f4,

        PR_ATTR_SYSTEM = 0x10f5,

        PidTagAttributeReadOnly = 0x10f6,

        /// <summary>
        /// Start of the block at 0x3000; values between 0x10f6 and 0x3000 have no member.
        /// </summary>
        PidTagRowId = 0x3000,

        PidTagDisplayName = 0x3001,

        PidTagAddrType = 0x3002,

        PidTagEmailAddress = 0x3003,

        PidTagComment = 0x3004,

        PidTagDepth = 0x3005,

        PidTagProviderDisplay = 0x3006,

        PidTagCreationTime = 0x3007,

        PidTagLastModificationTime = 0x3008,

        PidTagResourceFlags = 0x3009,

        PidTagProviderDllName = 0x300a,

        PidTagSearchKey = 0x300b,

        PidTagProviderUid = 0x300c,

        PidTagProviderOrdinal = 0x300d,

        PidTagConversationId = 0x3013,

        PidTagConversationIndexTracking = 0x3016,

        PidTagSortPosition = 0x3020,

        PidTagSortParentId = 0x3021,

        PidTagFormVersion = 0x3301,

        PidTagFormClsid = 0x3302,

        PidTagFormContactName = 0x3303,

        PidTagFormCategory = 0x3304,

        PidTagFormCategorySub = 0x3305,

        PidTagFormHostMap = 0x3306,

        PidTagFormHidden = 0x3307,

        PidTagFormDesignerName = 0x3308,

        PidTagFormDesignerGuid = 0x3309,

        PidTagFormMessageBehavior = 0x330a,

        /// <summary>
        /// Start of the block at 0x3400.
        /// </summary>
        PidTagDefaultStore = 0x3400,

        PidTagStoreSupportMask = 0x340D,

        PidTagStoreState = 0x340e,

        PidTagIpmSubtreeSearchKey = 0x3410,

        PidTagIpmOutboxSearchKey = 0x3411,

        PidTagIpmWastebasketSearchKey = 0x3412,

        PidTagIpmSentMailSearchKey = 0x3413,

        PidTagMdbProvider = 0x3414,

        PidTagReceiveFolderSettings = 0x3415,

        PidTagValidFolderMask = 0x35DF,

        PidTagIpmSubTreeEntryId = 0x35e0,

        PidTagIpmOutboxEntryId = 0x35e2,

        PidTagIpmWastebasketEntryId = 0x35e3,

        PidTagIpmSentMailEntryId = 0x35e4,

        PidTagViewsEntryId = 0x35e5,

        PidTagCommonViewsEntryId = 0x35e6,

        PidTagFinderEntryId = 0x35e7,

        /// <summary>
        /// Start of the block at 0x3600.
        /// </summary>
        PidTagContainerFlags = 0x3600,

        PidTagFolderType = 0x3601,

        PidTagContentCount = 0x3602,

        PidTagContentUnreadCount = 0x3603,

        PidTagCreateTemplates = 0x3604,

        PidTagDetailsTable = 0x3605,

        PidTagSearch = 0x3607,

        PidTagSelectable = 0x3609,

        PidTagSubFolders = 0x360a,

        PidTagStatus = 0x360b,

        PidTagAnr = 0x360c,

        PidTagContainerHierarchy = 0x360e,

        PidTagContainerContents = 0x360f,

        PidTagFolderAssociatedContents = 0x3610,

        PidTagDefCreateDL = 0x3611,

        PidTagDefCreateMailuser = 0x3612,

        PidTagContainerClass = 0x3613,

        PidTagContainerModifyVersion = 0x3614,

        PidTagDefaultViewEntryId = 0x3616,

        PidTagAssocContentCount = 0x3617,

        PidTagExtendedFolderFlags = 0x36da,

        /// <summary>
        /// Start of the block at 0x3700; 0x3706 and 0x3710, 0x3711 and 0x3715 inside it have no
        /// member.
        /// </summary>
        PidTagAttachmentX400Parameters = 0x3700,

        PidTagAttachDataBinary = 0x3701,

        PidTagAttachEncoding = 0x3702,

        PidTagAttachExtension = 0x3703,

        PidTagAttachFilename = 0x3704,

        PidTagAttachMethod = 0x3705,

        PidTagAttachLongFilename = 0x3707,

        PidTagAttachPathname = 0x3708,

        PidTagAttachRendering = 0x3709,

        PidTagAttachTag = 0x370a,

        PidTagRenderingPosition = 0x370b,

        PidTagAttachTransportName = 0x370c,

        PidTagAttachLongPathname = 0x370d,

        PidTagAttachMimeTag = 0x370e,

        PidTagAttachAdditionalInfo = 0x370f,

        PidTagAttachContentId = 0x3712,

        PidTagAttachContentLocation = 0x3713,

        PidTagAttachFlags = 0x3714,

        PidTagAttachContentDisposition = 0x3716,

        PidTagDisplayType = 0x3900,

        PidTagTemplateId = 0x3902,

        PidTagPrimaryCapability = 0x3904,

        PidTagDisplayTypeEx = 0x3905,

        PidTagSmtpAddress = 0x39FE,

        PidTag7BitDisplayName = 0x39ff,

        PidTagAccount = 0x3a00,

        PidTagAlternateRecipient = 0x3a01,

        PidTagCallbackTelephoneNumber = 0x3a02,

        PidTagConversionProhibited = 0x3a03,

        PidTagDiscloseRecipients = 0x3a04,

        PidTagGeneration = 0x3a05,

        PidTagGivenName = 0x3a06,

        PidTagGovernmentIdNumber = 0x3a07,

        PidTagBusinessTelephoneNumber = 0x3a08,

        PidTagHomeTelephoneNumber = 0x3a09,

        PidTagInitials = 0x3a0a,

        PidTagKeyword = 0x3a0b,

        PidTagLanguage = 0x3a0c,

        PidTagLocation = 0x3a0d,

        PidTagMailPermission = 0x3a0e,

        PidTagMhsCommonName = 0x3a0f,

        PidTagOrganizationalIdNumber = 0x3a10,

        PidTagSurname = 0x3a11,

        PidTagOriginalEntryId = 0x3a12,

        PidTagOriginalDisplayName = 0x3a13,

        PidTagOriginalSearchKey = 0x3a14,

        PidTagPostalAddress = 0x3a15,

        PidTagCompanyName = 0x3a16,

        PidTagTitle = 0x3a17,

        PidTagDepartmentName = 0x3a18,

        PidTagOfficeLocation = 0x3a19,

        PidTagPrimaryTelephoneNumber = 0x3a1a,

        PidTagBusiness2TelephoneNumber = 0x3a1b,

        PidTagCellularTelephoneNumber = 0x3a1c,

        PidTagRadioTelephoneNumber = 0x3a1d,

        PidTagCarTelephoneNumber = 0x3a1e,

        PidTagOtherTelephoneNumber = 0x3a1f,

        PidTagTransmitableDisplayName = 0x3a20,

        PidTagPagerTelephoneNumber = 0x3a21,

        PidTagUserCertificate = 0x3a22,

        PidTagPrimaryFaxNumber = 0x3a23,

        PidTagBusinessFaxNumber = 0x3a24,

        PidTagHomeFaxNumber = 0x3a25,

        PidTagBusinessAddressCountry = 0x3a26,

        PidTagBusinessAddressCity = 0x3a27,

        /// <summary>
        /// Shares 0x3a28 with PidTagStateOrProvinceW, so formatting 0x3a28 may print either name.
        /// </summary>
        PidTagBusinessAddressStateOrProvince = 0x3a28,

        /// <summary>
        /// Same number as the previous member; code that branches on the value treats the two names
        /// as one case.
        /// </summary>
        PidTagStateOrProvinceW = 0x3a28,

        PidTagBusinessAddressStreet = 0x3a29,

        PidTagBusinessAddressPostalCode = 0x3a2a,

        PidTagBusinessAddressPostOfficeBox = 0x3a2b,

        PidTagTelexNumber = 0x3a2c,

        PidTagIsdnNumber = 0x3a2d,

        PidTagAssistantTelephoneNumber = 0x3a2e,

        PidTagHome2TelephoneNumber = 0x3a2f,

        PidTagAssistant = 0x3a30,

        PidTagSendRichInfo = 0x3a40,

        PidTagWeddingAnniversary = 0x3a41,

        PidTagBirthday = 0x3a42,

        PidTagHobbies = 0x3a43,

        PidTagMiddleName = 0x3a44,

        PidTagDisplayNamePrefix = 0x3a45,

        PidTagProfession = 0x3a46,

        PidTagPreferredByName = 0x3a47,

        PidTagSpouseName = 0x3a48,

        PidTagComputerNetworkName = 0x3a49,

        PidTagCustomerId = 0x3a4a,

        PidTagTtyTddPhoneNumber = 0x3a4b,

        PidTagFtpSite = 0x3a4c,

        PidTagGender = 0x3a4d,

        PidTagManagerName = 0x3a4e,

        PidTagNickname = 0x3a4f,

        PidTagPersonalHomePage = 0x3a50,

        PidTagBusinessHomePage = 0x3a51,

        PidTagContactVersion = 0x3a52,

        PidTagContactEntryIds = 0x3a53,

        /// <summary>
        /// PidTagContactAddrTypes and PidTagContactAddrTypesW both equal 0x3a54, so only one of the
        /// pair can appear as a switch case label.
        /// </summary>
        PidTagContactAddrTypes = 0x3a54,

        PidTagContactAddrTypesW = 0x3a54,

        PidTagContactDefaultAddressIndex = 0x3a55,

        /// <summary>
        /// PidTagContactEmailAddresses and its W form share 0x3a56; a lookup by number cannot tell
        /// them apart.
        /// </summary>
        PidTagContactEmailAddresses = 0x3a56,

        PidTagContactEmailAddressesW = 0x3a56,

        PidTagCompanyMainPhoneNumber = 0x3a57,

        /// <summary>
        /// PidTagChildrensNames and its W form share 0x3a58.
        /// </summary>
        PidTagChildrensNames = 0x3a58,

        PidTagChildrensNamesW = 0x3a58,

        PidTagHomeAddressCity = 0x3a59,

        PidTagHomeAddressCountry = 0x3a5a,

        PidTagHomeAddressPostalCode = 0x3a5b,

        PidTagHomeAddressStateOrProvince = 0x3a5c,

        PidTagHomeAddressStreet = 0x3a5d,

        PidTagHomeAddressPostOfficeBox = 0x3a5e,

        PidTagOtherAddressCity = 0x3a5f,

        PidTagOtherAddressCountry = 0x3a60,

        PidTagOtherAddressPostalCode = 0x3a61,

        PidTagOtherAddressStateOrProvince = 0x3a62,

        PidTagOtherAddressStreet = 0x3a63,

        PidTagOtherAddressPostOfficeBox = 0x3a64,

        PidTagSendInternetEncoding = 0x3a71,

        /// <summary>
        /// Start of the block at 0x3d00; 0x3d03 has no member.
        /// </summary>
        PidTagStoreProviders = 0x3d00,

        PidTagAbProviders = 0x3d01,

        PidTagTransportProviders = 0x3d02,

        PidTagDefaultProfile = 0x3d04,

        PidTagAbSearchPath = 0x3d05,

        PidTagAbDefaultDir = 0x3d06,

        PidTagAbDefaultPab = 0x3d07,

        PidTagFilteringHooks = 0x3d08,

        PidTagServiceName = 0x3d09,

        PidTagServiceDllName = 0x3d0a,

        PidTagServiceEntryName = 0x3d0b,

        PidTagServiceUid = 0x3d0c,

        PidTagServiceExtraUids = 0x3d0d,

        PidTagServices = 0x3d0e,

        /// <summary>
        /// PidTagServiceSupportFiles and its W form share 0x3d0f, as do the two ServiceDeleteFiles
        /// members at 0x3d10 that follow.
        /// </summary>
        PidTagServiceSupportFiles = 0x3d0f,

        PidTagServiceSupportFilesW = 0x3d0f,

        PidTagServiceDeleteFiles = 0x3d10,

        PidTagServiceDeleteFilesW = 0x3d10,

        PidTagAbSearchPathUpdate = 0x3d11,

        PidTagProfileName = 0x3d12,

        /// <summary>
        /// Start of the block at 0x3e00.
        /// </summary>
        PidTagIdentityDisplay = 0x3e00,

        PidTagIdentityEntryId = 0x3e01,

        PidTagResourceMethodS = 0x3e02,

        PidTagResourceType = 0x3e03,

        PidTagStatusCode = 0x3e04,

        PidTagIdentitySearchKey = 0x3e05,

        PidTagOwnStoreEntryId = 0x3e06,

        PidTagResourcePath = 0x3e07,

        PidTagStatusString = 0x3e08,

        PidTagX400DeferredDeliveryCancel = 0x3e09,

        PidTagHeaderFolderEntryId = 0x3e0a,

        PidTagRemoteProgress = 0x3e0b,

        PidTagRemoteProgressText = 0x3e0c,

        PidTagRemoteValidateOk = 0x3e0d,

        /// <summary>
        /// Start of the block at 0x3f00.
        /// </summary>
        PidTagControlFlags = 0x3f00,

        PidTagControlStructure = 0x3f01,

        PidTagControlType = 0x3f02,

        PidTagDeltaX = 0x3f03,

        PidTagDeltaY = 0x3f04,

        PidTagXPos = 0x3f05,

        PidTagYPos = 0x3f06,

        PidTagControlId = 0x3f07,

        PidTagInitialDetailsPane = 0x3f08,

        /// <summary>
        /// 0x3fde, which lies between 0x3f08 and 0x3ff1; values around it have no member.
        /// </summary>
        PidTagInternetCodepage = 0x3fde,

        PidTagMessageLocaleId = 0x3ff1,

        PidTagCreatorName = 0x3FF8,

        PidTagCreatorEntryId = 0x3ff9,

        PidTagLastModifierName = 0x3ffa,

        PidTagLastModifierEntryId = 0x3ffb,

        PidTagMessageCodepage = 0x3ffd,

        /// <summary>
        /// Start of the block at 0x4019.
        /// </summary>
        PidTagSenderFlags = 0x4019,

        PidTagSentRepresentingFlags = 0x401A,

        PidTagCreatorAddressType = 0x4022,

        PidTagCreatorEmailAddress = 0x4023,

        PidTagSenderSimpleDisplayName = 0x4030,

        PidTagSentRepresentingSimpleDisplayName = 0x4031,

        PidTagReceivedRepresentingSimpleDisplayName = 0x4035,

        PidTagCreatorSimpleDisplayName = 0x4038,

        PidTagLastModifierSimpleDisplayName = 0x4039,

        PidTagOrgAddrType = 0x403d,

        PidTagOrgEmailAddr = 0x403e,

        PR_LastModifierFlags = 0x405a, 

        PR_OriginalAuthorFlags = 0x405d,        
        
        /// <summary>
        /// Start of the block at 0x5d01.
        /// </summary>
        PidTagSenderSmtpAddress = 0x5d01,

        PidTagSentRepresentingSmtpAddress = 0x5D02,

        PidTagReceivedBySmtpAddress = 0x5D07,

        PidTagReceivedRepresentingSmtpAddress = 0x5d08,

        /// <summary>
        /// Start of the block at 0x5ff6; 0x5ff8 to 0x5ffa, 0x5ffc and 0x5ffe have no member.
        /// </summary>
        PidTagRecipientDisplayName = 0x5FF6,

        PidTagRecipientEntryId = 0x5FF7,

        PidTagRecipientTrackStatusTime = 0x5ffb,

        PidTagRecipientFlags = 0x5ffd,

        PidTagRecipientTrackStatus = 0x5fff,

        /// <summary>
        /// Start of the values from 0x65c6 upward.
        /// </summary>
        PidTagSecureSubmitFlags = 0x65c6,

        PidTagChangeKey = 0x65e2,

        PidTagPredecessorChangeList = 0x65e3,

        PR_PROFILE_CONNECT_FLAGS = 0x6604,

        PR_PROFILE_TRANSPORT_FLAGS = 0x6605,

        PidTagUserEntryId = 0x6619,

        PidTagPstBestBodyProptag = 0x661d,

        PidTagPstLrNoRestrictions = 0x6633,

        PidTagPstHiddenCount = 0x6635,

        PidTagPstHiddenUnread = 0x6636,

        PidTagLatestPstEnsure = 0x66fa,

        PidTagAddressBookManageDistributionList = 0x6704,

        PidTagPstIpmsubTreeDescendant = 0x6705,

        PidTagAddressBookMessageId = 0x674f,

        PidTagPstSubTreeContainer = 0x6772,

        PidTagAssociated = 0x67aa,

        /// <summary>
        /// 0x67f1 through 0x67f3 are three consecutive values, then 0x67ff.
        /// </summary>
        PidTagLtpParentNid = 0x67f1,

        PidTagLtpRowId = 0x67f2,

        PidTagLtpRowVer = 0x67F3,

        PidTagPstPassword = 0x67ff,

        PidTagOfflineAddressBookName = 0x6800,

        PidTagSendOutlookRecallReport = 0x6803,

        PidTagOfflineAddressBookTruncatedProperties = 0x6805,

        PidTagMapiFormComposeCommand = 0x682f,

        PidTagScheduleInfoMonthsBusy = 0x6853,

        PR_SECURITY_FLAGS = 0x6E01,

        /// <summary>
        /// Start of the block at 0x7003.
        /// </summary>
        PidTagViewDescriptorFlags = 0x7003,

        PidTagViewDescriptorLinkTo = 0x7004,

        PidTagViewDescriptorViewFolder = 0x7005,

        PidTagViewDescriptorName = 0x7006,

        PidTagViewDescriptorVersion = 0x7007,

        /// <summary>
        /// Start of the block at 0x7ffa; values from 0x7ffa through 0x7fff have a member each.
        /// </summary>
        PidTagAttachmentLinkId = 0x7ffa,

        PidTagExceptionStartTime = 0x7ffb,

        PidTagExceptionEndTime = 0x7ffc,

        PidTagAttachmentFlags = 0x7ffd,

        PidTagAttachmentHidden = 0x7ffe,

        /// <summary>
        /// 0x7fff is the largest value in this enum, so every PropertyIdentifier member lies below
        /// 0x8000, beneath the values of the uint identifier enums above; a number of 0x8000 or
        /// more, such as 0x8b00, never matches a member here.
        /// </summary>
        PidTagAttachmentContactPhoto = 0x7fff

    }

    /// <summary>
    /// Broad category of a property value type, numbered 0 to 4; with int as the base type,
    /// default(PropertyTypeCategory) is FixedLength.
    /// </summary>
    public enum PropertyTypeCategory
    {
        FixedLength = 0,
        VariableLength = 1,
        FixedLengthMultipleValue = 2,
        VariableLengthMultipleValue = 3,
        /// <summary>
        /// The highest member, 4; any number above 4 cast to this enum gives an unnamed value that
        /// ToString prints as a number.
        /// </summary>
        Null = 4

    }

    /// <summary>
    /// Special sector numbers typed uint, all at the top of the 32-bit range; each member's
    /// Description repeats its label. 0xFFFFFFFB has no member, so a cast of that number prints as
    /// a bare number. A plain numeric comparison against MaxRegSect, such as (uint)n &lt;=
    /// (uint)SectorName.MaxRegSect, separates ordinary sector numbers from the marker values above
    /// it.
    /// </summary>
    public enum SectorName : uint
    {

        /// MAXREGSECT 
        [Description("MAXREGSECT")]
        MaxRegSect = 0xFFFFFFFA,

        /// DIFSECT 
        [Description("DIFSECT")]
        DifSect = 0xFFFFFFFC,

        /// FATSECT 
        [Description("FATSECT")]
        FatSect = 0xFFFFFFFD,

        /// ENDOFCHAIN 
        [Description("ENDOFCHAIN")]
        EndOfChain = 0xFFFFFFFE,

        /// FREESECT
        [Description("FREESECT")]
        FreeSect = 0xFFFFFFFF,
    }
}
