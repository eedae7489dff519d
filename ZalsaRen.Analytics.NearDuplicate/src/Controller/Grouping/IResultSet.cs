/*
 * Looks up the family for a given hash id within a result set.
 */
namespace ZalsaRen.Analytics.NearDuplicate.Controller.Grouping
{
    public interface IResultSet
    {
        IFamily GetFamily(int hashId);
    }
}
