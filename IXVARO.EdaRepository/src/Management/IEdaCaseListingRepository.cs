using IXVARO.EdaData.Management;

using System.Collections.Generic;


namespace IXVARO.EdaRepository.Management
{
	/// <summary>
	/// Contract for the management store's list of cases, with their work pending flags, work
	/// priorities, suspension state and client links.
	/// </summary>
	public interface IEdaCaseListingRepository
	{
		/// <summary>
		/// Adds a new case to the database
		/// </summary>
		/// <param name="newCase">The newCaseListing to add</param>
		void AddNewCase(EdaCaseListing newCase);

		/// <summary>
		/// Attaches a case from an existing case.
		/// </summary>
		/// <param name="newCaseListing">New case listing to attach</param>
		void AttachCase(EdaCaseListing newCaseListing);

		/// <summary>
		/// Checks if the case identified by its uuid exists
		/// </summary>
		/// <param name="uuid">The case to check</param>
		/// <returns>True if case exists, false otherwise</returns>
		bool CaseExists(string uuid);

		/// <summary>
		/// Checks if the case identified by its name exists
		/// </summary>
		/// <param name="name">The case to check</param>
		/// <returns>True if case exists, false otherwise</returns>
		bool CaseExistsByName(string name);

		/// <summary>
		/// Deletes case listings with the specified case uuids from the listing database
		/// </summary>
		/// <param name="caseUuids">The uuids of the cases to delete</param>
		void DeleteCaseListings(IEnumerable<string> caseUuids);

		/// <summary>
		/// Gets all active case listings
		/// </summary>
		/// <returns>All current active case listings</returns>
		ICollection<EdaCaseListing> GetActiveCaseListings();

		/// <summary>
		/// Gets all case listings in the database
		/// </summary>
		/// <returns>All current cases listings</returns>
		ICollection<EdaCaseListing> GetAllCaseListings();

		/// <summary>
		/// Gets a list of all cases for which the specified service is the web, analyzer, identifier
		/// or persistence service.
		/// </summary>
		/// <param name="serviceUid">The service to environmental-query</param>
		/// <returns>A collection of case listings</returns>
		ICollection<EdaCaseListing> GetAnalyzerServiceListings(string serviceUid);

		/// <summary>
		/// Case and client identification data for every case of one client.
		/// </summary>
		ICollection<CaseClientIdentificationInfo> GetCaseClientInfoByClientId(int clientId);

		/// <summary>
		/// Identification data only, lighter than full listings, for the cases of one client.
		/// </summary>
		ICollection<CaseIdentificationInfo> GetCaseInfoByClientId(int clientId);

		/// <summary>
		/// Gets the case listing for the specified name
		/// </summary>
		/// <param name="name">The case name</param>
		/// <returns>The case</returns>
		EdaCaseListing GetCaseListingByName(string name);

		/// <summary>
		/// Gets the case listing for the specified uid
		/// </summary>
		/// <param name="uuid">The case uuid</param>
		/// <returns>The case</returns>
		EdaCaseListing GetCaseListingByUuid(string uuid);

		/// <summary>
		/// Gets the case listing for the specified uids
		/// </summary>
		/// <param name="uuids">Te case Uuids to get</param>
		/// <returns>Collection of EdaCaseListings</returns>
		ICollection<EdaCaseListing> GetCaseListingsByUuids(IEnumerable<string> uuids);

		/// <summary>
		/// Gets all case listings accessible by a user based on the user's client ids and the clients related to
		/// the case.
		/// </summary>
		/// <param name="userId">The user to match</param>
		/// <param name="userClientIds">User's client Ids</param>
		/// <returns>All current cases listings accessible by a user</returns>
		ICollection<EdaCaseListing> GetCaseListingsForUserAndClients(System.Guid userId,
		                                                             IEnumerable<int> userClientIds);

		/// <summary>
		/// Gets the case listing for the specified name
		/// </summary>
		/// <param name="name">The case name</param>
		/// <returns>The case</returns>
		EdaCaseListing GetCaseListingWithoutNonTICasesByName(string name);

		/// <summary>
		/// Gets the case listing for the specified uuid, but not new AutoTriage cases.
		/// </summary>
		/// <param name="caseUuid">The case uuid</param>
		/// <returns>The case</returns>
		EdaCaseListing GetCaseListingWithoutNonTICasesByUuid(string caseUuid);

		/// <summary>
		/// Gets all case listing information for the case(s) listed. After loading the cases, loads the
		/// case services, agents, and blacklisted cases (all run at the case level) for the case.
		/// </summary>
		/// <param name="caseId">Uid of the case</param>
		/// <returns>List of case objects</returns>
		ICollection<EdaCaseListStatusInfo> GetCaseListStatusInfo(string caseId);

		/// <summary>
		/// Gets a list of cases which are currently available to be worked on
		/// </summary>
		/// <returns>An enumerable list of cases</returns>
		IEnumerable<EdaCaseListing> GetCasesBlacklistedOrWithWorkPending();

		/// <summary>
		/// Listings for every case linked to the given client id.
		/// </summary>
		ICollection<EdaCaseListing> GetCasesForClient(int clientId);

		/// <summary>
		/// Gets a list of cases which have WorkPending set to true.
		/// </summary>
		/// <returns>An enumerable list of cases</returns>
		ICollection<EdaCaseListing> GetCasesWithWorkPending();

		/// <summary>
		/// Returns a client's name for a case. If no client is associated with a case, returns null.
		/// </summary>
		/// <param name="caseUuid">The case to query</param>
		/// <returns>Client Name</returns>
		string GetClientName(string caseUuid);

		/// <summary>
		/// If the connection points to an EDA case, gets the meta-data about the eda case to ensure that tha case does exist and can be attached.
		/// </summary>
		/// <param name="caseDbConnectionString">The case connection string to test and get meta-data from</param>
		/// <returns>Helpful information about the case such as its uuid, the timestamp (AttachedOn), case description, if it can be attached, and if it is already attached.</returns>
		CaseListingIdentificationInfo GetInfoOfAttachingCase(string caseDbConnectionString);

		/// <summary>
		/// Returns the name of the case.
		/// </summary>
		/// <param name="uuid">The current case uuid</param>
		/// <returns>Name of the case</returns>
		string GetNameOfCase(string uuid);

		/// <summary>
		/// Returns a list of case names that can are non-ti lawcases need to be shown as Suspended.
		/// </summary>
		/// <returns>List of names of the cases</returns>
		ICollection<string> GetNonTiIxvaroCases();

		/// <summary>
		/// Returns a boolean indicating if the case has been suspended.
		/// </summary>
		/// <param name="caseUuid">The current case uuid</param>
		/// <returns>True if the case is suspended, false otherwise</returns>
		bool IsCaseSuspended(string caseUuid);

		/// <summary>
		/// Returns whether or not any work is currently existing in the case.
		/// </summary>
		/// <param name="caseUuid">The case to check on.</param>
		/// <returns>True if work is pending, false otherwise.</returns>
		bool IsWorkPendingForCase(string caseUuid);

		/// <summary>
		/// Re-works work priorities to make sure work weights are evenly distributed if WorkPriority gets wiped out or is
		/// too low.
		/// </summary>
		void ReOrderWorkPriorities();

		/// <summary>
		/// Set the case to have work pending - or to not have work pending - indicating to the storage system whether or not there is
		/// work pending in the case
		/// </summary>
		/// <param name="uuid">The case uuid to update</param>
		/// <param name="newState">The new work pending state</param>
		void SetWorkPendingState(string uuid, bool newState);

		/// <summary>
		/// Suspends a running case.
		/// </summary>
		/// <param name="caseUuid">The case to suspend</param>
		void SuspendCase(string caseUuid);

		/// <summary>
		/// UnSuspend a running case.
		/// </summary>
		/// <param name="caseUuid">The case to UnSuspend</param>
		void UnSuspendCase(string caseUuid);

		/// <summary>
		/// Takes a complete case listing object and writes its updated values to the case listing table.
		/// </summary>
		/// <param name="updatedCaseListing">The EdaCase object which contains updated values.</param>
		void UpdateCaseListingSettings(EdaCaseListing updatedCaseListing);

		/// <summary>
		/// Takes the incoming case listing values and updates the database with the new values.
		/// </summary>
		/// <param name="uuid">The case uuid to update</param>
		void UpdateCaseListingSettings(string uuid, string description, string client, int? clientId, bool isActive);

		/// <summary>
		/// Updates the sql record for both LastOpened Datetime and the local friendly-name CaseLastOpenedTimeStampLocal.
		/// </summary>
		/// <param name="caseUuid">The case to update the last opened on time for</param>
		void UpdateLastOpened(string caseUuid);

		/// <summary>
		/// Updates the case's schema version
		/// </summary>
		/// <param name="caseUuid">The case to update</param>
		/// <param name="schemaVersion">The EDA Schema number the case was migrated to</param>
		void UpdateSchemaVersion(string caseUuid, int schemaVersion);

		/// <summary>
		/// Takes a dictionary of case uuids and work priorities and updates the work priorities in the case list database.
		/// </summary>
		/// <param name="newPriorities">The dictionary of uuids and work priorities</param>
		/// <returns>True if priorities were updated, false if further work priority adjustment is needed</returns>
		bool UpdateWorkPriorities(IDictionary<string, int> newPriorities);
	}
}
