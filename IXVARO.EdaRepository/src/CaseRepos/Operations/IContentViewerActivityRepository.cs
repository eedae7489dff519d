/*
 * Declares operations for recording and reading a user's viewing activity on a resource within a
 * case; all five members take the same resource id, case id and user id.
 */
using IXVARO.EdaData.WebExplore;
using System;
using System.Collections.Generic;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    public interface IContentViewerActivityRepository
    {
        void AddViewerActivity(int resourceId, string caseId, Guid userId);
        /// <summary>
        /// Batch form of GetLastViewedDate, returning a dictionary keyed by resource id whose date
        /// values may be null.
        /// </summary>
        IDictionary<int, DateTime?> BulkGetLastViewedDate(IEnumerable<int> resourceIds, string caseId, Guid userId);
        DateTime? GetLastViewedDate(int resourceId, string caseId, Guid userId);
        ContentViewerRecentActivity GetViewerActivity(int resourceId, string caseId, Guid userId);
        void UpdateViewerActivityUpdatedDate(int resourceId, string caseId, Guid userId);
    }
}
