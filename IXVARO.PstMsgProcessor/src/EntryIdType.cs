/*
 * Kinds of entry id. Unknown is -1, so it cannot collide with the non-negative codes.
 */
namespace IXVARO.PstMsgProcessor
{
    public enum EntryIdType
    {
        Unknown = -1,
        OneOff = 0x0,
        Contact = 0x3,
        DistributionList = 0x4,
        GalMailUser = 0x5,
        GalDistributionList = 0x6
    }
}
