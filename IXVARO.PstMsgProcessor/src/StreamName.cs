/*
 * Named uint sentinel stream values; the uint base lets 0xFFFFFFFF fit.
 */
using System.ComponentModel;

namespace IXVARO.PstMsgProcessor
{
    public enum StreamName : uint
    {
        [Description("MAXREGSID")]
        MaxRegSid = 0xFFFFFFFA,

        [Description("NOSTREAM")]
        NoStream = 0xFFFFFFFF
    }
}
