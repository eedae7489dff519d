using IXVARO.EdaData;
using System.Collections.Generic;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    /// <summary>
    /// Contract for looking up, creating, renaming, ordering and deleting custodians. Custodians
    /// are identified both by ID and by name.
    /// </summary>
    public interface ICustodianRepository
    {
        /// <summary>
        /// Reports whether a custodian with exactly this name exists.
        /// </summary>
        bool CustodianExists(string name);

        /// <summary>
        /// Deletes every custodian whose ID is in the given list.
        /// </summary>
        void DeleteCustodians(IEnumerable<int> custodianIdsToDelete);

        /// <summary>
        /// Gets values for all the names in the table
        /// </summary>
        /// <returns>A collection of custodian names</returns>
        IEnumerable<string> GetAllCustodianNames();

        /// <summary>
        /// Returns the name of every custodian, keyed by custodian ID.
        /// </summary>
        IDictionary<int, string> GetAllCustodianNamesWithId();

        /// <summary>
        /// Gets all possible custodians
        /// </summary>
        /// <returns>An ordered list of custodians</returns>
        ICollection<Custodian> GetAllCustodians();

        /// <summary>
        /// Gets the number of custodians
        /// </summary>
        /// <returns>The total number of custodians</returns>
        int GetCountOfCustodians();

        /// <summary>
        /// Gets the count of custodians among custodians whose names start with the specified string.
        /// </summary>
        /// <param name="custodianNameStartsWith">The string that the custodian name must start with.</param>
        /// <returns>The count of custodians</returns>
        int GetCountOfCustodiansThatStartWithName(string custodianNameStartsWith);

        /// <summary>
        /// Gets the custodian by id
        /// </summary>
        /// <param name="custodianId">The custodian id</param>
        /// <returns>The identified custodian</returns>
        Custodian GetCustodianById(int custodianId);

        /// <summary>
        /// Gets the custodian by name
        /// </summary>
        /// <param name="name">The name of the custodian</param>
        /// <returns>The identified custodian</returns>
        Custodian GetCustodianByName(string name);

        /// <summary>
        /// Returns the custodians whose IDs are in the given list.
        /// </summary>
        ICollection<Custodian> GetCustodiansByIds(IEnumerable<int> custodianIDs);

        /// <summary>
        /// Returns the custodians linked to the given export.
        /// </summary>
        ICollection<Custodian> GetCustodiansForExport(int exportId);

        /// <summary>
        /// Returns the custodians linked to the given import session.
        /// </summary>
        IEnumerable<Custodian> GetCustodiansForImportSession(int importSessionId);

        /// <summary>
        /// Expects an open DB connection in case the caller is interning custodians at the same time
        /// </summary>
        /// <param name="withCustodians">If we want custodians included in this checksum</param>
        /// <returns></returns>
        string GetTableChecksum(bool withCustodians = false);

        /// <summary>
        /// Writes the custodian to the repository if one does not exist
        /// </summary>
        /// <param name="custodian">The custodian to add to the repository</param>
        /// <returns>The custodian that was added or the existing one with the same name</returns>
        Custodian InsertCustodianIfNotExists(Custodian custodian);

        /// <summary>
        /// Inserts a custodian with the given ID
        /// </summary>
        /// <param name="id">The ID to give the custodian</param>
        /// <param name="order">The order to give the custodian</param>
        /// <param name="name">The given name of the custodian</param>
        /// <param name="description">The description of the custodian</param>
        void InsertCustodianWithId(int id, int order, string name, string description, string creator);

        /// <summary>
        /// Renames the custodian and returns the updated custodian.
        /// </summary>
        Custodian RenameCustodian(int custodianId, string newName);

        /// <summary>
        /// Sets each custodian's display order. The dictionary maps a custodian ID to its new order
        /// value.
        /// </summary>
        void UpdateCustodianOrder(IDictionary<int, int> valuesToUpdate);

        /// <summary>
        /// Replaces the UFDR phone number string stored for the custodian.
        /// </summary>
        void UpdateCustodianUfdrPhoneNumbers(int custodianId, string ufdrPhoneNumbers);
    }
}
