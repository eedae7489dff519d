/*
 * Categories of parsed data, with the default values 0 to 3 in declaration order.
 */
namespace IXVARO.PstMsgProcessor
{
    public enum DataStructure
    {
        PropertyContext,
        TableContext,
        AllocatedData,
        UnallocatedData
    }
}
