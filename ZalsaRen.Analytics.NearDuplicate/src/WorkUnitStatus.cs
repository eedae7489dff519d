/*
 * Progress of a work unit: fresh, being worked on, or complete.
 */
namespace ZalsaRen.Analytics.NearDuplicate
{
    public enum WorkUnitStatus
    {
        Fresh,
        Working,
        Complete
    }
}
