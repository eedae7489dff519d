/*
 * Two filter processing levels; Full is value 0 and so the default.
 */
namespace IXVARO.Eda
{
    public enum FilterProcessingLevels
    {
        Full,
        Minimal
    }
}
