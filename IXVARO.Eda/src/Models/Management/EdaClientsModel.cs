/*
 * Gives callers the client, client-user and case-user operations by forwarding each call to one
 * injected clients repository. Every public method passes its arguments through unchanged and
 * returns the repository's result as is, so any lookup, filtering, creation or deletion rule is
 * decided in the repository. The only state is that repository reference, set once at
 * construction, and the methods need no particular call order.
 */
using IXVARO.EdaData.Management;
using IXVARO.EdaRepository.Management;
using System;
using System.Collections.Generic;

namespace IXVARO.Eda.Models.Management
{
    internal sealed class EdaClientsModel : IEdaClientsModel
    {
        /// <summary>
        /// Assigned once in the constructor and read by every method below; because it is readonly,
        /// pointing the model at a different store means building a new model.
        /// </summary>
        private readonly IEdaClientsRepository EdaClientsRepo;

        /// <summary>
        /// Creates a new model for working with clients.
        /// </summary>
        /// <param name="edaClientsRepository">The base repository to use for our operations.</param>
        internal EdaClientsModel(IEdaClientsRepository edaClientsRepository)
        {
            // No null check is made here, so a null repository only fails when the first method is
            // called.
            EdaClientsRepo = edaClientsRepository;
        }

        /// <inheritdoc />
        public int AddCaseUser(EdaCaseUser newUser)
        {
            // Returns the repository's int unchanged; what that number identifies is decided by
            // the repository.
            return EdaClientsRepo.AddCaseUser(newUser);
        }

        /// <inheritdoc />
        public void AssignUserToClient(Guid userId, int clientId)
        {
            EdaClientsRepo.AssignUserToClient(userId, clientId);
        }

        /// <inheritdoc />
        public bool CaseUserExists(Guid caseUserId, string caseUuid)
        {
            return EdaClientsRepo.CaseUserExists(caseUserId, caseUuid);
        }

        /// <inheritdoc />
        public void ClearAllCasesForUser(Guid userId)
        {
            EdaClientsRepo.ClearAllCasesForUser(userId);
        }

        /// <inheritdoc />
        public void ClearOrphanedCasesForClients(Guid userId, IEnumerable<int> currentClientIds)
        {
            // currentClientIds is handed over without being enumerated, so a lazy sequence is
            // first enumerated by the repository, not here.
            EdaClientsRepo.ClearOrphanedCasesForClients(userId, currentClientIds);
        }

        /// <inheritdoc />
        public void DeleteCaseUser(Guid userId)
        {
            EdaClientsRepo.DeleteCaseUser(userId);
        }

        /// <inheritdoc />
        public void DeleteCaseUsersForCase(string caseUuid)
        {
            EdaClientsRepo.DeleteCaseUsersForCase(caseUuid);
        }

        /// <inheritdoc />
        public void DeleteCaseUsersForCaseAndClient(string caseUuid, int clientId)
        {
            EdaClientsRepo.DeleteCaseUsersForCaseAndClient(caseUuid, clientId);
        }

        /// <inheritdoc />
        public void DeleteCaseUsersForCases(IEnumerable<string> caseUuids)
        {
            EdaClientsRepo.DeleteCaseUsersForCases(caseUuids);
        }

        /// <inheritdoc />
        public void DeleteClientUsersForUserId(Guid userId)
        {
            EdaClientsRepo.DeleteClientUsersForUserId(userId);
        }

        /// <inheritdoc />
        public void DeleteFromClientUsers(Guid userId, IEnumerable<int>? clientIdsToIgnore)
        {
            // The signature allows a null clientIdsToIgnore, and it is passed through as null
            // rather than turned into an empty sequence.
            EdaClientsRepo.DeleteFromClientUsers(userId, clientIdsToIgnore);
        }

        /// <inheritdoc />
        public ICollection<EdaClient> GetAllEdaClients()
        {
            return EdaClientsRepo.GetAllEdaClients();
        }

        /// <inheritdoc />
        public ICollection<EdaCaseUser> GetCaseUsersForCase(string caseUuid)
        {
            return EdaClientsRepo.GetCaseUsersForCase(caseUuid);
        }

        /// <inheritdoc />
        public ICollection<EdaCaseUser> GetCaseUsersForUserId(Guid userId)
        {
            return EdaClientsRepo.GetCaseUsersForUserId(userId);
        }

        /// <inheritdoc />
        public EdaClient? GetClientById(int clientId)
        {
            return EdaClientsRepo.GetClientById(clientId);
        }

        /// <inheritdoc />
        public EdaClient? GetClientByName(string clientName)
        {
            // Typed as nullable, so callers must handle null; the overload below that takes
            // createIfNotExists is declared to return a non-null client.
            return EdaClientsRepo.GetClientByName(clientName);
        }

        /// <inheritdoc />
        public EdaClient GetClientByName(string clientName, bool createIfNotExists)
        {
            return EdaClientsRepo.GetClientByName(clientName, createIfNotExists);
        }

        /// <inheritdoc />
        public ICollection<EdaClient> GetClientsByIds(IEnumerable<int> clientIds)
        {
            return EdaClientsRepo.GetClientsByIds(clientIds);
        }

        /// <inheritdoc />
        public ICollection<EdaClient> GetClientsByUserId(Guid userId)
        {
            return EdaClientsRepo.GetClientsByUserId(userId);
        }

        /// <inheritdoc />
        public ICollection<EdaClientUser> GetClientUsersByUserIds(IEnumerable<Guid> userIds)
        {
            return EdaClientsRepo.GetClientUsersByUserIds(userIds);
        }

        /// <inheritdoc />
        public ICollection<EdaClientUser> GetClientUsersForClientId(int clientId)
        {
            return EdaClientsRepo.GetClientUsersForClientId(clientId);
        }

        /// <inheritdoc />
        public void RemoveUsersFromCase(IEnumerable<Guid> userIds, IEnumerable<string> caseUuids)
        {
            EdaClientsRepo.RemoveUsersFromCase(userIds, caseUuids);
        }

        /// <inheritdoc />
        public void RemoveUsersFromClient(IEnumerable<Guid> userIds, int clientId)
        {
            // The public name and the repository name differ: RemoveUsersFromClient forwards to
            // DeleteUsersFromClient, with userIds and clientId in the same order.
            EdaClientsRepo.DeleteUsersFromClient(userIds, clientId);
        }

    }
}
