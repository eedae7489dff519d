using IXVARO.EdaData.Management;

using System;
using System.Collections.Generic;


namespace IXVARO.EdaRepository.Management
{
	/// <summary>
	/// Contract for clients, the users assigned to them, and the users granted access to each case.
	/// </summary>
	public interface IEdaClientsRepository
	{
		/// <summary>
		/// Adds a case user to the casesusers table.
		/// </summary>
		/// <param name="newUser">The user to add</param>
		int AddCaseUser(EdaCaseUser newUser);

		/// <summary>
		/// Adds one user to one client; case access is stored apart, in the case users table.
		/// </summary>
		void AssignUserToClient(Guid userId, int clientId);

		/// <summary>
		/// Checks of a case user exists in the caseusers-cases table for a given uuid
		/// </summary>
		/// <param name="caseUserId">The users id for the case user</param>
		/// <param name="caseUuid">The case uuid for the case user</param>
		/// <returns>True if the case user record exists, false otherwise</returns>
		bool CaseUserExists(Guid caseUserId, string caseUuid);

		/// <summary>
		/// Removes ALL cases from casesusers
		/// </summary>
		/// <param name="userId">UserId</param>
		void ClearAllCasesForUser(Guid userId);

		/// <summary>
		/// Removes a user's case access for cases whose clients are no longer in the given client
		/// id list.
		/// </summary>
		void ClearOrphanedCasesForClients(Guid userId, IEnumerable<int> currentClientIds);

		void DeleteCaseUser(Guid userId);

		void DeleteCaseUsersForCase(string caseUuid);

		/// <summary>
		/// Removes case users only where both the case and the client match.
		/// </summary>
		void DeleteCaseUsersForCaseAndClient(string caseUuid, int clientId);

		void DeleteCaseUsersForCases(IEnumerable<string> caseUuids);

		void DeleteClientUsersForUserId(Guid userId);

		/// <summary>
		/// Removes the user's client links except those in the ignore list; an empty list removes
		/// them all.
		/// </summary>
		void DeleteFromClientUsers(Guid userId, IEnumerable<int> clientIdsToIgnore);

		void DeleteUsersFromClient(IEnumerable<Guid> userIds, int clientId);

		/// <summary>
		/// Gets a list of all clients in the client db
		/// </summary>
		/// <returns>Collection of clients in the client db</returns>
		ICollection<EdaClient> GetAllEdaClients();

		/// <summary>
		/// Gets a collection of case users for a single case.
		/// </summary>
		/// <param name="caseUuid"></param>
		/// <returns>Enumerable collection of case users based on case uuid</returns>
		ICollection<EdaCaseUser> GetCaseUsersForCase(string caseUuid);

		/// <summary>
		/// Gets a list of all the cases a user has access to.
		/// </summary>
		/// <returns>A collection with the user &amp; associated cases (which include case listing info)</returns>
		ICollection<EdaCaseUser> GetCaseUsersForUserId(Guid userId);

		/// <summary>
		/// Gets the client with the specified id
		/// </summary>
		/// <param name="clientId">Client ID to get</param>
		/// <returns>An EDAClient or null if the client is not listed</returns>
		EdaClient GetClientById(int clientId);

		/// <summary>
		/// Gets the client with the specified name. Name parameter is case insensitive.
		/// </summary>
		/// <param name="clientName">Client Name to get</param>
		/// <returns>An EDAClient or null if the client is not listed</returns>
		EdaClient GetClientByName(string clientName);

		/// <summary>
		/// Gets the client with the specified name. Name parameter is case insensitive.
		/// </summary>
		/// <param name="clientName">Client Name to get</param>
		/// <param name="createIfNotExists">If the client doesn't exist, if this flag is true, then the client is created and returned.</param>
		/// <returns>An EDAClient or null if the client is not listed</returns>
		EdaClient GetClientByName(string clientName, bool createIfNotExists);

		/// <summary>
		/// Gets the client with the specified ids
		/// </summary>
		/// <param name="clientIds">Client IDs to get</param>
		/// <returns>A collection of EDAClients</returns>
		ICollection<EdaClient> GetClientsByIds(IEnumerable<int> clientIds);

		/// <summary>
		/// Gets a list of all the clients a user has access to
		/// </summary>
		/// <param name="userId"></param>
		/// <returns>A list of clients related to a user (based on clientUsers table)</returns>
		ICollection<EdaClient> GetClientsByUserId(Guid userId);

		/// <summary>
		/// Client user links for several users in one query.
		/// </summary>
		ICollection<EdaClientUser> GetClientUsersByUserIds(IEnumerable<Guid> userIds);

		/// <summary>
		/// Get the client users for the specified client Id
		/// </summary>
		/// <param name="clientId">The client to get the users for</param>
		/// <returns>A collection of users</returns>
		ICollection<EdaClientUser> GetClientUsersForClientId(int clientId);

		/// <summary>
		/// Removes every given user from every given case, the full cross product of both lists.
		/// </summary>
		void RemoveUsersFromCase(IEnumerable<Guid> userIds, IEnumerable<string> caseUuids);
	}
}
