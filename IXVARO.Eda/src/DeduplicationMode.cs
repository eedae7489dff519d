/*
 * Deduplication scope; Incremental is value 0 and so the default.
 */
namespace IXVARO.Eda
{
    public enum DeduplicationMode
    {
        Incremental,
        Full
    }
}
