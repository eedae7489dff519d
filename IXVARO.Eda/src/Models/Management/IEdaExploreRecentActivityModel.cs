using System;
using System.Collections.Generic;
using IXVARO.EdaData.Management;

namespace IXVARO.Eda.Models.Management
{
    /// <summary>
    /// The model interface for the recent explore activities of a user.
    /// </summary>
    public interface IEdaExploreRecentActivityModel
    {
        /// <summary>
        /// Gets the recent activities of the user in the given case.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="caseId">The case id.</param>
        /// <returns>List of recent activities.</returns>
        ICollection<EdaExploreRecentActivity> GetActivities(Guid userId, string caseId);

        /// <summary>
        /// Gets the previous activity of the user in the given case.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="caseId">The case id.</param>
        /// <returns>List of activities.</returns>
        ICollection<EdaExploreRecentActivity> GetPreviousActivity(Guid userId, string caseId);

        /// <summary>
        /// Logs an activity of the user in the given case.
        /// </summary>
        /// <param name="title">The title of the activity.</param>
        /// <param name="type">The type of the activity.</param>
        /// <param name="resourceId">The id of the resource the activity refers to.</param>
        /// <param name="caseId">The case id.</param>
        /// <param name="userId">The user id.</param>
        void LogActivity(string title, string type, int resourceId, string caseId, Guid userId);
    }
}
