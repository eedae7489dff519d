using System;
using System.Collections.Generic;
using System.Linq;
using VELMELIA.GenUtils.Extensions;
using IXVARO.EdaData;
using IXVARO.EdaRepository.CaseRepos.Operations;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    /// <summary>
    /// Defines the CustodianModel class for interacting with <see cref="IXVARO.EdaData.Custodian">Custodians</see> in the case database.
    /// </summary>
    internal sealed class CustodianModel : ICustodianModel
    {
        private readonly ICustodianRepository CustodianRepo;
        internal CustodianModel(ICustodianRepository custodianRepo)
        {
            CustodianRepo = custodianRepo;
        }
        /// <summary>
        /// Gets whether the case contains a custodian with the specified name.
        /// </summary>
        /// <param name="name">Name of the custodian to validate.</param>
        /// <returns>
        /// True if the case contains a custodian with the same name in its database;
        /// false if no custodian exists with the specified name.
        /// </returns>
        public bool CustodianExists(string name)
        {
            return CustodianRepo.CustodianExists(name);
        }
        /// <summary>
        /// Deletes the specified custodians from the case and all documents that are tagged with those custodians.
        /// </summary>
        /// <param name="custodianIdsToDelete">Enumeration of the unique custodian IDs to delete.</param>
        public void DeleteCustodians(IEnumerable<int> custodianIdsToDelete)
        {
            CustodianRepo.DeleteCustodians(custodianIdsToDelete);
        }
        /// <summary>
        /// Gets all the custodian names in the case in no particular order.
        /// </summary>
        /// <returns>
        /// An enumeration of all the string names of all the custodians in the case review.  The enumeration
        /// could be empty if no custodians exist in the case.
        /// </returns>
        public IEnumerable<string> GetAllCustodianNames()
        {
            return CustodianRepo.GetAllCustodianNames();
        }
        /// <summary>
        /// Gets the custodian names and their ID in a sorted list matching the ID to the names.
        /// </summary>
        /// <returns>
        /// A sorted list of key->value pairs matching each custodians ID to its name.  The list
        /// could be empty if no custodians exist in the case.
        /// </returns>
        public SortedList<int, string> GetAllCustodianNamesWithId()
        {
            return CustodianRepo.GetAllCustodianNamesWithId().ToSortedList(x => x.Key, x => x.Value);
        }
        /// <summary>
        /// Gets a collection of all the custodians in the case in no particular order.
        /// </summary>
        /// <returns>
        /// A collection of all the custodians in the case review.  The collection could be empty if no
        /// custodians exist in the case.
        /// </returns>
        public ICollection<Custodian> GetAllCustodians()
        {
            return CustodianRepo.GetAllCustodians();
        }
        /// <summary>
        /// Gets all the custodians in the case in the defined order and a secondary order by creation date.
        /// </summary>
        /// <returns>
        /// A collection of all the custodians in the case review ordered by their defined Order and their
        /// creation date.  The collection could be empty if no custodians exist in the
        /// case.
        /// </returns>
        public ICollection<Custodian> GetAllCustodiansInOrder()
        {
            return
                this.GetAllCustodians().OrderBy(c => c.Order).ThenBy(c => c.Created).ToList();
        }
        /// <summary>
        /// Gets the total number of custodians in the case.
        /// </summary>
        /// <returns>Total count of existing custodians in the case</returns>
        public int GetCountOfCustodians()
        {
            return CustodianRepo.GetCountOfCustodians();
        }
        /// <summary>
        /// Gets the count of custodians whose names start with the specified text
        /// </summary>
        public int GetCountOfCustodiansThatStartWithName(string custodianNameStartsWith)
        {
            return CustodianRepo.GetCountOfCustodiansThatStartWithName(custodianNameStartsWith);
        }
        /// <summary>
        /// Gets the matching custodian object with the specified ID.
        /// </summary>
        /// <param name="custodianId">Unique ID of the custodian to be returned.</param>
        /// <returns>The matching custodian object corresponding to the ID.  Null if the custodian couldn't be found.</returns>
        public Custodian GetCustodianById(int custodianId)
        {
            return CustodianRepo.GetCustodianById(custodianId);
        }
        /// <summary>
        /// Gets the matching custodian object with the specified name.
        /// </summary>
        /// <param name="name">Unique name of the custodian to be returned.</param>
        /// <returns>The matching custodian object corresponding to the name.  Null if the custodian couldn't be found.</returns>
        public Custodian GetCustodianByName(string name)
        {
            return CustodianRepo.GetCustodianByName(name);
        }
        /// <summary>
        /// Gets all the custodian objects with the specified IDs.
        /// </summary>
        /// <param name="custodianIDs">Enumeration of unique ID of custodians to return.</param>
        /// <returns>
        /// A collection of custodians matching the input ID parameters.  The collection could be empty
        /// if none of the IDs match.
        /// </returns>
        public ICollection<Custodian> GetCustodiansByIds(IEnumerable<int> custodianIDs)
        {
            return CustodianRepo.GetCustodiansByIds(custodianIDs);
        }
        /// <summary>
        /// Gets the custodians that are associated with the documents contained within an export batch.
        /// </summary>
        /// <remarks>
        /// The expectation will be that the custodians associated with the export are the complete set of
        /// custodians used to tag the documents in the batch.
        /// </remarks>
        /// <param name="exportId">Unique identifier of the export batch</param>
        /// <returns>
        /// Collection of custodians assigned to the document ranges of the export.  If no export batch exists
        /// for the ID parameter, an empty list will be returned.
        /// </returns>
        public ICollection<Custodian> GetCustodiansForExport(int exportId)
        {
            return CustodianRepo.GetCustodiansForExport(exportId);
        }
        /// <summary>
        /// Gets all the custodians matching the input ingestion session ID
        /// </summary>
        public IEnumerable<Custodian> GetCustodiansForImportSession(int importSessionId)
        {
            return CustodianRepo.GetCustodiansForImportSession(importSessionId);
        }
        /// <summary>
        /// Gets the table checksum for the custodians table
        /// </summary>
        public string GetTableChecksum(bool withCustodians = false)
        {
            return CustodianRepo.GetTableChecksum(withCustodians);
        }
        /// <summary>
        /// Inserts a custodian into the case only if it doesn't exist already.
        /// </summary>
        /// <remarks>
        /// This method is used during import where it's uncertain if the incoming custodian name
        /// has already been added to the custodians table prior.  Confirm if the custodian exists
        /// and if it does return the payload value.
        /// If it doesn't already exist, append it to the custodians table then return the value.
        /// </remarks>
        /// <param name="custodian">Custodian payload to insert</param>
        /// <returns>Returns the payload custodian if it already exists, otherwise returns the payload with new Id value</returns>
        public Custodian InsertCustodianIfNotExists(Custodian custodian)
        {
            return CustodianRepo.InsertCustodianIfNotExists(custodian);
        }
        /// <summary>
        /// Inserts a custodian with a static provided Id with no validation that it is unique.
        /// </summary>
        /// <param name="id">Id to insert</param>
        /// <param name="order">Order number of the custodian</param>
        /// <param name="name">Custodian's name</param>
        /// <param name="description">Custodian's description</param>
        /// <param name="creator">Created by value</param>
        public void InsertCustodianWithId(int id, int order, string name, string description, string creator)
        {
            CustodianRepo.InsertCustodianWithId(id, order, name, description, creator);
        }
        /// <summary>
        /// Renames the custodian currently found in the case with the input ID to the specified new name.
        /// </summary>
        /// <param name="custodianId">Unique ID of the custodian to rename.</param>
        /// <param name="newName">The new custodian name.</param>
        /// <returns>The new custodian with its update name.</returns>
        /// <exception cref="System.ArgumentException">Thrown if another custodian with the new name already exists</exception>
        /// <exception cref="System.NullReferenceException">Thrown if the custodian being renamed doesn't exist.</exception>
        public Custodian RenameCustodian(int custodianId, string newName)
        {
            //  Format new name the same way it would appear when adding a new custodian.
            newName = Custodian.FormatCustodianName(newName);
            // The lookup uses the formatted name, so a name that differs only in ways
            // FormatCustodianName removes still matches an existing custodian.
            var custodian = GetCustodianByName(newName);

            // Renaming a custodian to its own current name is allowed, because the match has the
            // same id.
            if (custodian != null && custodian.Id != custodianId)
            {
                throw new ArgumentException("Custodian with name '" + newName + "' already exists. Please choose a new name.");
            }

            var retVal = CustodianRepo.RenameCustodian(custodianId, newName);
            // A null result means no custodian has this id. This is reported only after the
            // duplicate-name check has passed.
            if (retVal is null)
            {
                throw new NullReferenceException($"Rename failed, custodian with id '{custodianId}' not found");
            }

            return retVal;
        }
        /// <summary>
        /// Updates the case custodians with the new ordering based on their location in the incoming collection.
        /// </summary>
        /// <param name="custodians">Collection of custodians in the desired case order.</param>
        /// <returns>True if the order of the custodians has changed.</returns>
        public bool UpdateCustodianOrder(IEnumerable<Custodian> custodians)
        {
            // A null or empty input changes nothing and reports no change.
            if (custodians.IsNullOrEmpty())
                return false;
            //  Get the custodians in the proper order already applied, centralized this logic into the data access layer
            var existing = GetAllCustodiansInOrder();
            var custodianIdsInOrder = custodians.Select(c => c.Id).ToList();

            // A change is detected by comparing the joined id lists. Omitted ids or unknown ids
            // also count as a change. For example, "1,2,3" against "1,3" differs.
            var ordersHaveChanged = string.Join(",", existing.Select(c => c.Id)) != string.Join(",", custodianIdsInOrder);

            //  create non-sequence values for updating
            Dictionary<int, int> updatedOrderValues = new Dictionary<int, int>();
            var orderVal = 1;
            foreach (var custodianId in custodianIdsInOrder)
            {
                // Ids that are not in the case are skipped and do not use up an order value.
                var c = existing.FirstOrDefault(x => x.Id == custodianId);
                if (c != null)
                {
                    // A duplicate id in the input would throw here, because Dictionary.Add does
                    // not allow repeated keys.
                    updatedOrderValues.Add(c.Id, orderVal);
                    orderVal++;
                }
            }
            //  Add in any custodians that weren't found previously.  This is important for new imports or deleted
            //  ingestion sessions which might not contain data that used all case custodians in
            //  document range sources.
            foreach (var custodian in existing.Where(x => !custodianIdsInOrder.Contains(x.Id)))
            {
                updatedOrderValues.Add(custodian.Id, orderVal);
                orderVal++;
            }
            // Every existing custodian receives an order value, even when ordersHaveChanged is
            // false.
            CustodianRepo.UpdateCustodianOrder(updatedOrderValues);
            return ordersHaveChanged;
        }
        /// <summary>
        /// Updates the UFDR Phone numbers for a custodian
        /// </summary>
        public void UpdateCustodianUfdrPhoneNumbers(int custodianId, string ufdrPhoneNumbers)
        {
            CustodianRepo.UpdateCustodianUfdrPhoneNumbers(custodianId, ufdrPhoneNumbers);
        }
    }
}
