/*
 * Names the numeric identifiers of properties shared across item types, stored as uint. PidLidNull
 * is 0, so a default or uninitialised variable of this enum reads as PidLidNull. Most values run
 * from 0x8501 upward. The exceptions are the recurrence ids from 0x1000 to 0x100D and
 * PromptSendUpdate at 0x8045.
 */
namespace IXVARO.PstMsgProcessor
{
    public enum CommonPropertyIdentifier : uint
    {
        PidLidNull = 0x00000000,
        PidLidDayOfMonth = 0x00001000,
        PidLidICalendarDayOfWeekMask = 0x00001001,
        PidLidOccurrences = 0x00001005,
        PidLidMonthOfYear = 0x00001006,
        PidLidNoEndDateFlag = 0x0000100B,
        PidLidRecurrenceDuration = 0x0000100D,
        /// <summary>
        /// 0x8045 also names PidLidWorkAddressStreet in AddressPropertyIdentifier, so mapping a raw
        /// number back to a name needs to know which enum applies.
        /// </summary>
        PidLidPromptSendUpdate = 0x00008045,
        /// <summary>
        /// The reminder ids from Delta to TimeDate are consecutive, 0x8501 to 0x8505.
        /// </summary>
        PidLidReminderDelta = 0x00008501,
        PidLidReminderTime = 0x00008502,
        PidLidReminderSet = 0x00008503,
        PidLidReminderTimeTime = 0x00008504,
        PidLidReminderTimeDate = 0x00008505,
        PidLidPrivate = 0x00008506,
        PidLidAgingDontAgeMe = 0x0000850E,
        PidLidSideEffects = 0x00008510,
        PidLidRemoteStatus = 0x00008511,
        PidLidSmartNoAttach = 0x00008514,
        PidLidCommonStart = 0x00008516,
        PidLidCommonEnd = 0x00008517,
        PidLidTaskMode = 0x00008518,
        PidLidTaskGlobalId = 0x00008519,
        PidLidAutoProcessState = 0x0000851A,
        PidLidReminderOverride = 0x0000851C,
        PidLidReminderType = 0x0000851D,
        PidLidReminderPlaySound = 0x0000851E,
        PidLidReminderFileParameter = 0x0000851F,
        PidLidVerbStream = 0x00008520,
        PidLidVerbResponse = 0x00008524,
        PidLidFlagRequest = 0x00008530,
        PidLidBilling = 0x00008535,
        /// <summary>
        /// NonSendable To, Cc and Bcc take 0x8536 to 0x8538. Their track-status ids at 0x8543 to
        /// 0x8545 keep the same To, Cc, Bcc order.
        /// </summary>
        PidLidNonSendableTo = 0x00008536,
        PidLidNonSendableCc = 0x00008537,
        PidLidNonSendableBcc = 0x00008538,
        PidLidCompanies = 0x00008539,
        PidLidContacts = 0x0000853A,
        PidLidNonSendToTrackStatus = 0x00008543,
        PidLidNonSendCcTrackStatus = 0x00008544,
        PidLidNonSendBccTrackStatus = 0x00008545,
        PidLidCurrentVersion = 0x00008552,
        PidLidCurrentVersionName = 0x00008554,
        PidLidReminderSignalTime = 0x00008560,
        PidLidImapDeleted = 0x00008570,
        PidLidHeaderItem = 0x00008578,
        PidLidInternetAccountName = 0x00008580,
        PidLidInternetAccountStamp = 0x00008581,
        PidLidUseTnef = 0x00008582,
        PidLidContactLinkSearchKey = 0x00008584,
        PidLidContactLinkEntry = 0x00008585,
        PidLidContactLinkName = 0x00008586,
        PidLidSpamOriginalFolder = 0x0000859C,
        PidLidToDoOrdinalDate = 0x000085A0,
        PidLidToDoSubOrdinal = 0x000085A1,
        PidLidToDoTitle = 0x000085A4,
        PidLidInfoPathFormName = 0x000085B1,
        PidLidClassified = 0x000085B5,
        PidLidClassification = 0x000085B6,
        PidLidClassificationDescription = 0x000085B7,
        PidLidClassificationGuid = 0x000085B8,
        PidLidClassificationKeep = 0x000085BA,
        PidLidReferenceEntryId = 0x000085BD,
        PidLidValidFlagStringProof = 0x000085BF,
        PidLidFlagString = 0x000085C0,
        /// <summary>
        /// Ids 0x85C6 to 0x85CB are consecutive, with ConversationProcessed at 0x85C9 among the
        /// action ids.
        /// </summary>
        PidLidConversationActionMoveFolderEid = 0x000085C6,
        PidLidConversationActionMoveStoreEid = 0x000085C7,
        PidLidConversationActionMaxDeliveryTime = 0x000085C8,
        PidLidConversationProcessed = 0x000085C9,
        PidLidConversationActionLastAppliedTime = 0x000085CA,
        PidLidConversationActionVersion = 0x000085CB,
        PidLidPendingStateForSiteMailboxDocument = 0x000085E0
    }
}
