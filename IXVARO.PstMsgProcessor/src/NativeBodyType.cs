/*
 * Codes for a message's original body format, 0 to 4. Undefined is the default value.
 */
namespace IXVARO.PstMsgProcessor
{
    public enum NativeBodyType
    {
        Undefined = 0x00000000,
        PlainText = 0x1, // = PidTagBody
        Rtf = 0x2, // = PidTagRtfCompressed
        Html = 0x3, // = PidTagHtml (ex PidTagBodyHtml)
        ClearSigned = 0x4
    }
}
