/*
 * Kinds of storage block, numbered 0 to 5 by declaration order since no values are given.
 */
namespace IXVARO.PstMsgProcessor
{
    public enum BlockType
    {
        DataBlock,
        SiBlock,
        SlBlock,
        XBlock,
        XxBlock,
        LumpDataBlock
    }
}
