/*
 * Lifecycle states of a document set, with None as the zero default.
 */
namespace ZalsaRen.Analytics.NearDuplicate
{
    public enum DocSetStatus
    {
        None = 0,
        Building,
        Complete,
        GeneratingWorkUnits,
        WorkUnitsGenerated
    }
}
