/*
 * Chooses the indexing engine, either automatically or one of two explicit kinds.
 */
namespace ZalsaRen.Analytics.NearDuplicate
{
    public enum IndexEngineType
    {
        AutoSelect,
        Standard,
        Expanded
    }
}
