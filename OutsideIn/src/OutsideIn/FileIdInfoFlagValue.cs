/*
 * Requests either the normal or the raw file identification result.
 */
namespace OutsideIn
{
    public enum FileIdInfoFlagValue
    {
        Normal = 0,
        RawFI = 1
    }
}
