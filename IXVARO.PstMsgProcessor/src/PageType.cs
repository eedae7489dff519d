namespace IXVARO.PstMsgProcessor
{
    /// <summary>
    /// The ptype byte of a PST page trailer (MS-PST 2.2.2.7.1).
    /// </summary>
    public enum PageType : byte
    {
        BlockBTree = 0x80,
        NodeBTree = 0x81,
        FreeMap = 0x82,
        AllocationPageMap = 0x83,
        AllocationMap = 0x84,
        FreePageMap = 0x85,
        DensityList = 0x86
    }
}
