using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Collections.Concurrent;

using IXVARO.EdaCommon;
using IXVARO.EdaData;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    /// <summary>
    /// Maintains interactions with content viewer activity
    /// </summary>
    public interface IContentViewerActivityModel
    {
        /// <summary>
        /// Logs a document resource access through content viewer by a user.
        /// </summary>
        /// <param name="resourceId">The document item resource id</param>
        /// <param name="caseId">The case id of user access</param>
        /// <param name="userId"> The user requested access</param>
        void LogActivity(int resourceId, string caseId, Guid userId);

        /// <summary>
        /// Gets the last viewing time of a document resource by a user.
        /// </summary>
        /// <param name="resourceId">The document item resource id</param>
        /// <param name="caseId">The case id of user access</param>
        /// <param name="userId"> The user requested access</param>
        /// <returns>DateTime when activity is created by user</returns>
        DateTime? GetLastViewedDate(int resourceId, string caseId, Guid userId);

        /// <summary>
        /// Gets the last viewing time of a list of resource by a user
        /// </summary>
        /// <param name="resourceIds">The document item resource ids</param>
        /// <param name="caseId">The case id of user access</param>
        /// <param name="userId"> The user requested access</param>
        /// <returns>Dictionary of resource ids and accessed time</returns>
        IDictionary<int, DateTime?> BulkGetLastViewedDate(IEnumerable<int> resourceIds, string caseId, Guid userId);
    }
}
