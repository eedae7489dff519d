/*
 * Numeric ids for three calendar-processing properties. ClientIntent at 0x15 sits apart from the
 * two ids at 0x85CC and 0x85CD.
 */
namespace IXVARO.PstMsgProcessor
{
    public enum CalendarAssistantPropertyIdentifier : uint
    {
        PidLidClientIntent = 0x00000015,
        PidLidServerProcessed = 0x000085CC,
        PidLidServerProcessingActions = 0x000085CD
    }
}
