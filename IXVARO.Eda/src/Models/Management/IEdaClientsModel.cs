using System;
using System.Collections.Generic;
using IXVARO.EdaData.Management;

namespace IXVARO.Eda.Models.Management
{
    /// <summary>
    /// The model interface for the groups tab control.
    /// All methods contain database interactions.
    /// </summary>
    public interface IEdaClientsModel
    {
        /// <summary>
        /// Gets clients view models.
        /// </summary>
        /// <returns>A list of client view models.</returns>
        ICollection<EdaClient> GetAllEdaClients();

        /// <summary>
        /// Gets the client by client id.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <returns></returns>
        EdaClient GetClientById(int clientId);

        /// <summary>
        /// Gets all the Client users.
        /// </summary>
        /// <returns></returns>
        ICollection<EdaClientUser> GetClientUsersByUserIds(IEnumerable<Guid> userIds);

        /// <summary>
        /// Assigns the user to client.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="clientId">The client id.</param>
        void AssignUserToClient(Guid userId, int clientId);

        /// <summary>
        /// Checks if the user is assigned to a client and retrieves the ID.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <returns></returns>
        ICollection<EdaClient> GetClientsByUserId(Guid userId);

        /// <summary>
        /// Gets the clients by Ids
        /// </summary>
        /// <param name="clientIds"></param>
        /// <returns></returns>
        ICollection<EdaClient> GetClientsByIds(IEnumerable<int> clientIds);

        /// <summary>
        /// Gets the client users by client Id
        /// </summary>
        /// <param name="clientId"></param>
        /// <returns></returns>
        ICollection<EdaClientUser> GetClientUsersForClientId(int clientId);

        /// <summary>
        /// Adds a case user.
        /// </summary>
        /// <param name="newUser">The new case user.</param>
        /// <returns></returns>
        int AddCaseUser(EdaCaseUser newUser);

        /// <summary>
        /// Removes users from client lists.
        /// </summary>
        /// <param name="userIds"></param>
        /// <param name="clientId"></param>
        void RemoveUsersFromClient(IEnumerable<Guid> userIds, int clientId);

        /// <summary>
        /// Removes users from case lists.
        /// </summary>
        /// <param name="userIds"></param>
        /// <param name="caseUuids"></param>
        void RemoveUsersFromCase(IEnumerable<Guid> userIds, IEnumerable<string> caseUuids);

        /// <summary>
        /// Clears out all the orphaned cases for a users set of client ids.
        /// </summary>
        /// <param name="userId">The user id to clear out cases for</param>
        /// <param name="currentClientIds">The personal cases to clear out for the specified user</param>
        void ClearOrphanedCasesForClients(Guid userId, IEnumerable<int> currentClientIds);

        /// <summary>
        /// gets a user for the specified case
        /// </summary>
        /// <param name="caseUuid">the case uuid value</param>
        /// <returns>a collection of case users</returns>
        /// <remarks>Returns user Name and Type info for an administrator to consume</remarks>
        ICollection<EdaCaseUser> GetCaseUsersForCase(string caseUuid);

        /// <summary>
        /// gets the cases to which the user is assigned
        /// </summary>
        /// <param name="userId">the user id</param>
        /// <returns>collection of case users</returns>
        ICollection<EdaCaseUser> GetCaseUsersForUserId(Guid userId);

        /// <summary>
        /// Removes all the users to which the case uuid has been assigned to
        /// </summary>
        /// <param name="caseUuid">the case uuid to remove users for</param>
        void DeleteCaseUsersForCaseAndClient(string caseUuid, int clientId);

        /// <summary>
        /// Removes all case user entries for the given case
        /// </summary>
        /// <param name="caseUuid">caseUuid</param>
        void DeleteCaseUsersForCase(string caseUuid);

        /// <summary>
        /// Removes all case user entries for cases from programmatically prepared list
        /// </summary>
        /// <param name="caseUuids">caseUuids</param>
        void DeleteCaseUsersForCases(IEnumerable<string> caseUuids);

        /// <summary>
        /// Deletes all the cases assigned to a user in order to recreate the assignments
        /// </summary>
        /// <param name="userId">the user id to delete cases</param>
        void ClearAllCasesForUser(Guid userId);

        /// <summary>
        /// Deletes all the client assignments of a user in order to recreate the assignments
        /// </summary>
        /// <param name="userId">the user id to delete client assignments for</param>
        void DeleteClientUsersForUserId(Guid userId);

        /// <summary>
        /// Deletes the client users from the AD group not in the designated AD group
        /// </summary>
        /// <param name="userId">the user id</param>
        /// <param name="clientIdsToIgnore">the client ids to remove users for but ignore associated clients</param>
        void DeleteFromClientUsers(Guid userId, IEnumerable<int> clientIdsToIgnore);

        /// <summary>
        /// Deletes the user's entry from the case user table
        /// </summary>
        /// <param name="userId">the user id</param>
        void DeleteCaseUser(Guid userId);

        /// <summary>
        /// Determines if case user already exists
        /// </summary>
        /// <param name="caseUserId">case user id</param>
        /// <param name="caseUuid">case uuid</param>
        /// <returns>true if case user exist, false otherwise</returns>
        bool CaseUserExists(Guid caseUserId, string caseUuid);

        /// <summary>
        /// Gets a client by their name
        /// </summary>
        /// <param name="clientName"></param>
        EdaClient GetClientByName(string clientName);

        /// <summary>
        /// Gets a client by their name
        /// </summary>
        /// <param name="clientName"></param>
        /// <param name="createIfNotExists">true to create the client if it does not exist</param>
        EdaClient GetClientByName(string clientName, bool createIfNotExists);
    }
}
