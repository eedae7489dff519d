/*
 * Declares handing out deduplication work units and releasing each with a success flag, plus total
 * and deduplicated item counts.
 */
namespace ZalsaRen.Analytics.EmailThreading.Processing.Deduplicating
{
    public interface IDeduplicationManager
    {
        #region functions

        DeduplicationWorkUnit GetWorkUnit();

        void ReleaseWorkUnit(DeduplicationWorkUnit work, bool success);

        #endregion functions

        #region properties

        int TotalItems { get; }

        int ItemsDeduped { get; }

        #endregion properties
    }
}
