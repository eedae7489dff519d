using IXVARO.EdaData.Management;

using System;
using System.Collections.Generic;


namespace IXVARO.EdaRepository.Management
{
	/// <summary>
	/// Contract for explore activity records, kept per user and per case.
	/// </summary>
	public interface IEdaExploreRecentActivityRepository
	{
		/// <summary>
		/// Gets activity made by a user in a case
		/// </summary>
		/// <param name="userId">User id which performed the activity</param>
		/// <param name="caseId">The case the activity occurred on</param>
		/// <returns>A collection of the activities</returns>
		ICollection<EdaExploreRecentActivity> GetActivities(Guid userId, string caseId);

		/// <summary>
		/// Get the previous activity for a user
		/// </summary>
		/// <param name="userId">User id</param>
		/// <param name="caseId">Case uuid</param>
		/// <returns>Previous activity</returns>
		ICollection<EdaExploreRecentActivity> GetPreviousActivity(Guid userId, string caseId);

		/// <summary>
		/// Logs activity to the database table for audit logging.
		/// </summary>
		/// <param name="title">Document or item name</param>
		/// <param name="type">The type of thing that our user clicked on (document, topic, fingerprint, screenshot, etc}</param>
		/// <param name="resourceId">ID of the document or item</param>
		/// <param name="caseId">Case uuid</param>
		/// <param name="userId">User ID</param>
		void LogActivity(string title, string type, int resourceId, string caseId, Guid userId);
	}
}
