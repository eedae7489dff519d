/*
 * Names the message kinds an item can map to; Unknown is first, so it equals 0 and is the default
 * of an unset field.
 */
namespace IXVARO.PstMsgProcessor.Output
{
    public enum MessageClassMappings
    {
        Unknown,
        Note,
        Appointment,
        MeetingRequest,
        MeetingResponse,
        AppointmentException,
        Journal,
        Task,
        Contact,
        Document,
        StickyNote,
        DeliveryReceipt,
        NonDeliveryReceipt,
        ReadReceipt,
        Group,
        Account,
        Rule,
        DistributionList
    }
}
