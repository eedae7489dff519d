using IXVARO.EdaData.Management;

using System.Collections.Generic;


namespace IXVARO.EdaRepository.Management
{
	/// <summary>
	/// Contract for the list of cases that services must skip until they are taken off it.
	/// </summary>
	public interface IEdaCaseBlacklistRepository
	{
		/// <summary>
		/// Returns all blacklist records for the specified case
		/// </summary>
		/// <param name="caseUuid">The case we are interested in</param>
		/// <returns>A collection of blacklist records for the case</returns>
		ICollection<EdaCaseBlackListing> AllBlacklistsForCase(string caseUuid);

		/// <summary>
		/// Adds a case to the blacklist / ignore list. No services will
		/// work on blacklisted cases until they are un-blacklisted.
		/// </summary>
		/// <param name="caseUuid">The case to put on the ignore list.</param>
		/// <param name="serviceUid">The service which is blacklisting this case</param>
		/// <param name="attemptCount">The number ot attempts the blacklist has made so far</param>
		/// <param name="reason">The brief reason the case is being blacklisted</param>
		/// <param name="detail">More detail as to why the case has been blacklisted</param>
		void BlacklistCase(string caseUuid, string serviceUid, int attemptCount, string reason, string detail);

		/// <summary>
		/// Checks if a case is currently blacklisted from work / ignored
		/// </summary>
		/// <param name="caseUuid">The case to check</param>
		/// <returns>True if blacklisted, false otherwise</returns>
		bool BlackListed(string caseUuid);

		/// <summary>
		/// Un-blacklists / unignores a case such that services can start
		/// recognizing it as a valid case to work when ready.
		/// </summary>
		/// <param name="caseUuid">The case to un-blacklist</param>
		void UnBlacklistCase(string caseUuid);

		/// <summary>
		/// Cancels the blacklisting effects for a service on a specific case
		/// and attempts to re-running the case. If the service is the only
		/// one doing work on the case, the case is unblacklisted.
		/// </summary>
		/// <param name="caseUuid">The case being worked on</param>
		/// <param name="serviceUid">The service trying to run work on its behalf of the case</param>
		void UnBlacklistCase(string caseUuid, string serviceUid);
	}
}
