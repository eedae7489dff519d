using System.Collections.Generic;
using IXVARO.EdaData;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    /// <summary>
    /// Data model for accessing information about custodian data.
    /// </summary>
    public interface ICustodianModel
    {
        /// <summary>
        /// withCustodians decides whether the custodians themselves are part of the checksum.
        /// </summary>
        string GetTableChecksum(bool withCustodians = false);

        ICollection<EdaData.Custodian> GetAllCustodians();

        ICollection<EdaData.Custodian> GetCustodiansByIds(IEnumerable<int> custodianIDs);

        ICollection<EdaData.Custodian> GetAllCustodiansInOrder();

        IEnumerable<string> GetAllCustodianNames();

        SortedList<int, string> GetAllCustodianNamesWithId();

        /// <summary>
        /// Lookup by name. CustodianExists gives a plain yes or no answer.
        /// </summary>
        Custodian GetCustodianByName(string name);

        Custodian GetCustodianById(int custodianId);

        ICollection<Custodian> GetCustodiansForExport(int exportId);

        /// <summary>
        /// Determines if a custodian with the specified name exists.
        /// </summary>
        bool CustodianExists(string name);

        int GetCountOfCustodians();

        /// <summary>
        /// Gets the count of custodians with names that start with the provided parameter.
        /// </summary>
        /// <param name="custodianNameStartsWith">Specified custodian prefix</param>
        /// <returns>Count of custodians with specified prefix</returns>
        int GetCountOfCustodiansThatStartWithName(string custodianNameStartsWith);

        void DeleteCustodians(IEnumerable<int> custodianIdsToDelete);

        /// <summary>
        /// Inserts the custodian record if it's not already present; otherwise, returns the existing custodian.
        /// </summary>
        Custodian InsertCustodianIfNotExists(Custodian custodian);

        /// <summary>
        /// The caller supplies the id and order instead of letting them be generated, so the values
        /// must not collide with existing rows.
        /// </summary>
        void InsertCustodianWithId(int id, int order, string name, string description, string creator);

        Custodian RenameCustodian(int custodianId, string newName);

        /// <summary>
        /// Assigned the order for each custodian
        /// </summary>
        /// <param name="custodians">Custodians to order based on its array indexes</param>
        /// <remarks>Updates all CustodianOrder based on its array indexes</remarks>
        bool UpdateCustodianOrder(IEnumerable<Custodian> custodians);

        IEnumerable<Custodian> GetCustodiansForImportSession(int importSessionId);

        void UpdateCustodianUfdrPhoneNumbers(int custodianId, string ufdrPhoneNumbers);
    }
}
