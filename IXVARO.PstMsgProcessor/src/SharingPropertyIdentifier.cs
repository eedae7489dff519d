namespace IXVARO.PstMsgProcessor
{
    public enum SharingPropertyIdentifier : uint
    {
        /// <summary>
        /// Members after an explicit value take the previous value plus one, so inserting or
        /// reordering a member silently shifts every later id up to the next explicit assignment.
        /// </summary>
        PidLidSharingStatus = 0x00008A00,
        PidLidSharingProviderGuid, //PT_BINARY 
        PidLidSharingProviderName, //PT_UNICODE 
        PidLidSharingProviderUrl, //PT_UNICODE 
        PidLidSharingRemotePath, //PT_UNICODE 
        PidLidSharingRemoteName, //PT_UNICODE 
        PidLidSharingRemoteUid, //PT_BINARY 
        PidLidSharingInitiatorName, //PT_UNICODE 
        PidLidSharingInitiatorSmtp, //PT_UNICODE 
        PidLidSharingInitiatorEntryId, //PT_BINARY 
        PidLidSharingFlags, //PT_LONG 
        PidLidSharingProviderExtension, //PT_UNICODE 
        PidLidSharingRemoteUser, //PT_UNICODE 
        PidLidSharingRemotePass, //PT_UNICODE 
        PidLidSharingLocalPath, //PT_UNICODE 
        /// <summary>
        /// Explicit values restart the count where ids are skipped. For example, 0x8A10 follows
        /// this member and 0x8A11 and 0x8A12 are not defined.
        /// </summary>
        PidLidSharingLocalName = 0x00008A0F, //PT_UNICODE 
        PidLidSharingLocalUid, //PT_BINARY 
        /// <summary>
        /// 0x8A13 leaves a gap after LocalUid (0x8A10). The next two members are 0x8A14 and 0x8A15.
        /// </summary>
        PidLidSharingFilter = 0x00008A13, //PT_UNICODE 
        PidLidSharingLocalType, //PT_LONG 
        PidLidSharingFolderEntryId, //PT_BINARY 
        /// <summary>
        /// From here the implicit run reaches PidLidSharingLastSyncTime at 0x8A1F, and 0x8A20 is
        /// left unused.
        /// </summary>
        PidLidSharingCapabilities = 0x00008A17, //PT_LONG 
        PidLidSharingFlavor, //PT_LONG 
        PidLidSharingAnonymity, //PT_LONG 
        PidLidSharingReciprocation, //PT_LONG 
        PidLidSharingPermissions, //PT_LONG 
        PidLidSharingInstanceGuid, //PT_BINARY 
        PidLidSharingRemoteType, //PT_LONG 
        PidLidSharingParticipants, //PT_MV_UNICODE 
        PidLidSharingLastSyncTime, //PT_SYSTIME 
        /// <summary>
        /// This run climbs one by one to PidLidSharingRemoteComment at 0x8A2F.
        /// </summary>
        PidLidSharingExtensionXml = 0x00008A21, //PT_UNICODE 
        PidLidSharingRemoteLastModificationTime, //PT_SYSTIME 
        PidLidSharingLocalLastModificationTime, //PT_SYSTIME 
        PidLidSharingConfigurationUrl, //PT_UNICODE 
        PidLidSharingStart, //PT_SYSTIME 
        PidLidSharingStop, //PT_SYSTIME 
        PidLidSharingResponseType, //PT_LONG 
        PidLidSharingResponseTime, //PT_SYSTIME 
        PidLidSharingOriginalMessageEntryId, //PT_BINARY 
        PidLidSharingSyncInterval, //PT_LONG 
        PidLidSharingDetail, //PT_LONG 
        PidLidSharingTimeToLive, //PT_LONG 
        PidLidSharingBindingEntryId, //PT_BINARY 
        PidLidSharingIndexEntryId, //PT_BINARY 
        PidLidSharingRemoteComment, //PT_UNICODE 
        /// <summary>
        /// PidLidSharingLocalStoreUid lands at 0x8A4A. The next member restates 0x8A4B explicitly,
        /// which matches what the count would give anyway.
        /// </summary>
        PidLidSharingWorkingHoursStart = 0x00008A40, //PT_LONG 
        PidLidSharingWorkingHoursEnd, //PT_LONG 
        PidLidSharingWorkingHoursDays, //PT_LONG 
        PidLidSharingWorkingHoursTimeZone, //PT_BINARY 
        PidLidSharingDataRangeStart, //PT_SYSTIME 
        PidLidSharingDataRangeEnd, //PT_SYSTIME 
        PidLidSharingRangeStart, //PT_SYSTIME 
        PidLidSharingRangeEnd, //PT_SYSTIME 
        PidLidSharingRemoteStoreUid, //PT_BINARY 
        PidLidSharingLocalStoreUid, //PT_BINARY 
        PidLidSharingRemoteByteSize = 0x00008A4B, //PT_LONG 
        PidLidSharingRemoteCrc = 0x00008A4C, //PT_LONG 
        PidLidSharingLocalComment, //PT_UNICODE 
        PidLidSharingRoamLog, //PT_BINARY 
        PidLidSharingRemoteMessageCount, //PT_LONG 
        /// <summary>
        /// Only single members follow each explicit value here. TimeToLiveAuto becomes 0x8A56 and
        /// ParentBindingEntryId 0x8A5C.
        /// </summary>
        PidLidSharingBrowseUrl = 0x00008A51, //PT_UNICODE 
        PidLidSharingLastAutoSyncTime = 0x00008A55, //PT_SYSTIME 
        PidLidSharingTimeToLiveAuto, //PT_LONG 
        PidLidSharingRemoteVersion = 0x00008A5B, //PT_LONG 
        PidLidSharingParentBindingEntryId, //PT_BINARY 
        PidLidSharingSyncFlags = 0x00008A60, //PT_LONG 
    }
}
