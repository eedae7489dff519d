/*
 * Numeric ids for meeting properties, stored as uint. All values are small, from 0x2 to 0x24.
 */
namespace IXVARO.PstMsgProcessor
{
    public enum MeetingPropertyIdentifier : uint
    {
        PidLidWhere = 0x00000002,
        PidLidIsSilent = 0x00000004,
        PidLidIsRecurring = 0x00000005,
        PidLidOptionalAttendees = 0x00000007,
        PidLidDelegateMail = 0x00000009,
        PidLidIsException = 0x0000000A,
        PidLidTimeZone = 0x0000000C,
        /// <summary>
        /// Recurrence start and end occupy four consecutive ids, 0xD to 0x10, with the date before
        /// the time in each pair.
        /// </summary>
        PidLidStartRecurrenceDate = 0x0000000D,
        PidLidStartRecurrenceTime = 0x0000000E,
        PidLidEndRecurrenceDate = 0x0000000F,
        PidLidEndRecurrenceTime = 0x00000010,
        PidLidDayInterval = 0x00000011,
        PidLidMonthInterval = 0x00000013,
        PidLidYearInterval = 0x00000014,
        PidLidMonthOfYearMask = 0x00000017,
        PidLidCalendarType = 0x0000001C,
        PidLidAllAttendeesList = 0x0000001D,
        PidLidAppointmentMessageClass = 0x00000024
    }
}
