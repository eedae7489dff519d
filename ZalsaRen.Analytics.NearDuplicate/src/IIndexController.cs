/*
 * Drives indexing work units: a worker takes a unit, lists its comparison records, checks each for
 * size closeness, compares it, then completes the unit with its similars or releases it. Touching
 * refreshes a unit by its two set ids.
 */
using System.Collections.Generic;

namespace ZalsaRen.Analytics.NearDuplicate
{
    public interface IIndexController
    {
        bool TryGetWorkUnit(out WorkUnit aUnit);
        void ReleaseWorkUnit(WorkUnit aUnit);
        void CompleteWorkUnit(WorkUnit finishedUnit, List<Similar> similars);
        bool IsSizeCloseEnough(IndexController.ComparisonRecord rec);
        Similar Compare(IndexController.ComparisonRecord rec);
        IEnumerable<IndexController.ComparisonRecord> GetComparisons(WorkUnit unit);
        void TouchWorkUnit(int set1Id, int set2Id);
    }
}
