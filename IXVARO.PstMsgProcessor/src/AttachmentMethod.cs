/*
 * Numeric codes for how an attachment's data is held. These are distinct values, not bits, and the
 * value 3 has no member.
 */
namespace IXVARO.PstMsgProcessor
{
    public enum AttachmentMethod : uint
    {
        /*PidTagAttachMethod property */
        None = 0x00000000,
        ByValue = 0x00000001,
        ByReference = 0x00000002,
        ByReferenceOnly = 0x00000004,
        EmbeddedMessage = 0x00000005,
        OleStorage = 0x00000006,
        ByWebReference = 0x00000007
    }
}
