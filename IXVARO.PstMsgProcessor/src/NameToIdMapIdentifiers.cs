/*
 * Full 32-bit tags split as in Recipient: the high 16 bits are the id and the low 16 bits the
 * type. So 0x00020102 is id 2, type 0x0102.
 */
namespace IXVARO.PstMsgProcessor
{
    public enum NameToIdMapIdentifiers : uint
    {
        PidTagNameidBucketCount = 0x00010003,
        PidTagNameidStreamGuid = 0x00020102,
        PidTagNameidStreamEntry = 0x00030102,
        PidTagNameidStreamString = 0x00040102,
        PidTagNameidBucketBase = 0x10000102
    }
}
