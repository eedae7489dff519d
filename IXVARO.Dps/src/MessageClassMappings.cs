/*
 * Maps message classes to item kinds numbered 0 to 17; Unknown is 0, so an unset value reads as
 * Unknown.
 */
#region


#endregion

namespace IXVARO.Dps
{
    public enum MessageClassMappings
    {
        Unknown = 0,
        Note = 1,
        Appointment = 2,
        MeetingRequest = 3,
        MeetingResponse = 4,
        AppointmentException = 5,
        Journal = 6,
        Task = 7,
        Contact = 8,
        Document = 9,
        StickyNote = 10,
        DeliveryReceipt = 11,
        NonDeliveryReceipt = 12,
        ReadReceipt = 13,
        Group = 14,
        Account = 15,
        Rule = 16,
        DistributionList = 17
    }
}
