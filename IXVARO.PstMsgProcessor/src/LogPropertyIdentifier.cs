/*
 * Numeric ids for journal-entry properties, all between 0x8700 and 0x8712. Start, Duration and End
 * take the consecutive ids 0x8706 to 0x8708.
 */
namespace IXVARO.PstMsgProcessor
{
    // MS-OXOJOURNAL
    // 2.2.1
    // https://msdn.microsoft.com/en-us/library/ee158326(v=exchg.80).aspx
    public enum LogPropertyIdentifier : uint
    {
        PidLidLogType = 0x00008700,
        PidLidLogStart = 0x00008706,
        PidLidLogDuration = 0x00008707,
        PidLidLogEnd = 0x00008708,
        PidLidLogFlags = 0x0000870C,
        PidLidLogDocumentPrinted = 0x0000870E,
        PidLidLogDocumentSaved = 0x0000870F,
        PidLidLogDocumentRouted = 0x00008710,
        PidLidLogDocumentPosted = 0x00008711,
        PidLidLogTypeDesc = 0x00008712
    }
}
