/*
 * Hands out comparison sets as units of work and accepts their comparison results.
 */
using System.Collections.Generic;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database.MinHash
{
    public interface IWorkDispatcher
    {
        ComparisonSet GetUnitOfWork();
        void SubmitResults(IEnumerable<ComparisonResult> results);
    }
}
