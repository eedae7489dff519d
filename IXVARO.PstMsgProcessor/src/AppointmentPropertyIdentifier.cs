/*
 * Names the numeric identifiers of appointment properties, stored as uint and all between 0x8200
 * and 0x825F. Only listed numbers have names. For example, 0x8206 lies inside the range but has no
 * member, so casting it gives an unnamed value.
 */
namespace IXVARO.PstMsgProcessor
{
    // MS-OXOCAL
    // 2.2.1
    // https://msdn.microsoft.com/en-us/library/ee157690(v=exchg.80).aspx
    public enum AppointmentPropertyIdentifier : uint
    {
        PidLidSendAsIcal = 0x00008200,
        PidLidAppointmentSequence = 0x00008201,
        PidLidAppointmentSequenceTime = 0x00008202,
        PidLidAppointmentLastSequence = 0x00008203,
        PidLidChangeHighlight = 0x00008204,
        PidLidBusyStatus = 0x00008205,
        PidLidAppointmentAuxiliaryFlags = 0x00008207,
        PidLidLocation = 0x00008208,
        /// <summary>
        /// Start and end values come in adjacent pairs with start first, for the whole, time and
        /// clip pairs. The date pair below is the exception: EndDate at 0x8211 comes before
        /// StartDate at 0x8212.
        /// </summary>
        PidLidAppointmentStartWhole = 0x0000820D,
        PidLidAppointmentEndWhole = 0x0000820E,
        PidLidAppointmentStartTime = 0x0000820F,
        PidLidAppointmentEndTime = 0x00008210,
        PidLidAppointmentEndDate = 0x00008211,
        PidLidAppointmentStartDate = 0x00008212,
        PidLidAppointmentDuration = 0x00008213,
        PidLidAppointmentColor = 0x00008214,
        PidLidAppointmentSubType = 0x00008215,
        PidLidAppointmentRecur = 0x00008216,
        PidLidAppointmentStateFlags = 0x00008217,
        PidLidResponseStatus = 0x00008218,
        PidLidAppointmentReplyTime = 0x00008220,
        PidLidRecurring = 0x00008223,
        PidLidIntendedBusyStatus = 0x00008224,
        PidLidFInvited = 0x00008229,
        PidLidFExceptionalAttendees = 0x0000822B,
        PidLidRecurrenceType = 0x00008231,
        PidLidRecurrencePattern = 0x00008232,
        PidLidTimeZoneStruct = 0x00008233,
        PidLidTimeZoneDescription = 0x00008234,
        PidLidClipStart = 0x00008235,
        PidLidClipEnd = 0x00008236,
        /// <summary>
        /// The attendee strings put the combined list at 0x8238, then To and Cc at 0x823B and
        /// 0x823C.
        /// </summary>
        PidLidAllAttendeesString = 0x00008238,
        PidLidToAttendeesString = 0x0000823B,
        PidLidCcAttendeesString = 0x0000823C,
        PidLidConferencingType = 0x00008241,
        PidLidDirectory = 0x00008242,
        PidLidOrganizerAlias = 0x00008243,
        PidLidAutoStartCheck = 0x00008244,
        PidLidAutoStartWhen = 0x00008245,
        PidLidAllowExternalCheck = 0x00008246,
        PidLidCollaborateDoc = 0x00008247,
        PidLidNetShowUrl = 0x00008248,
        PidLidOnlinePassword = 0x00008249,
        PidLidAppointmentProposedDuration = 0x00008256,
        PidLidAppointmentCounterProposal = 0x00008257,
        PidLidAppointmentProposalNumber = 0x00008259,
        PidLidAppointmentNotAllowPropose = 0x0000825A,
        /// <summary>
        /// The time-zone display pair takes the last two ids: start at 0x825E, end at 0x825F.
        /// </summary>
        PidLidAppointmentTimeZoneDefinitionStartDisplay = 0x0000825E,
        PidLidAppointmentTimeZoneDefinitionEndDisplay = 0x0000825F
    }
}
