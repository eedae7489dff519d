/*
 * Persists indexing work units. It hands out an unfinished unit given a time interval, and it
 * touches, submits or releases units. It also reads a set's TCodes, counts total and completed
 * units, and resets indexing.
 */
using System;
using System.Collections.Generic;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database
{
    public interface IIndexingRepository
    {
        WorkUnit GetUnfinishedWorkUnit(TimeSpan interval);
        void TouchWorkUnit(int set1Id, int set2Id);
        IList<TCode> GetTCodesForDocSet(int setId);
        bool SubmitWorkUnit(WorkUnit workUnit, List<Similar> similars);
        void ReleaseWorkUnit(WorkUnit aUnit);
        int CountWorkUnits();
        int CountCompletedWorkUnits();
        void ResetIndexing();
    }
}
