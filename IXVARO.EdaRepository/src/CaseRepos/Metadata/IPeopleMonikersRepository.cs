using IXVARO.EdaData.PeopleMonikers;
using System;
using System.Collections.Generic;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    /// <summary>
    /// Stores person-name monikers and links them to inventory items. Monikers are plain strings,
    /// and the links are built from InventoryItemPeopleMoniker records.
    /// </summary>
    public interface IPeopleMonikersRepository
    {
        /// <summary>
        ///     Persist a collection of InventoryItemPeopleMonikers.
        /// </summary>
        /// <param name="iiPmsToAdd"></param>
        void AddInventoryItemPeopleMonikers(IList<InventoryItemPeopleMoniker> iiPmsToAdd);

        /// <summary>
        ///     Adds a collection of PeopleMonikers to the database.
        /// </summary>
        /// <param name="monikersToAdd">String values of the names that we want to insert</param>
        void AddMonikers(IList<string> monikersToAdd);

        /// <summary>
        /// Gets a list of monikers starting with the string passed in
        /// </summary>
        /// <param name="matchName">The string that the names must start with</param>
        /// <param name="pageNumber">The page number to start with</param>
        /// <param name="pageSize">The number of items per page</param>
        /// <returns>The list of names found</returns>
        PeopleMonikerList GetPagedMonikersList(string matchName, int pageNumber = 1, int pageSize = 10);

        /// <summary>
        ///     Takes a collection of monikers and determines if they exist in the PeopleMonikers table.
        /// </summary>
        /// <param name="monikersToLookup">Query value to query on.</param>
        /// <returns>A collection of the PeopleMonikers found in the DB.</returns>
        IList<PeopleMoniker> GetPeopleMonikers(ICollection<string> monikersToLookup);

        /// <summary>
        ///     Gets a count of all the People Monikers in the DB
        /// </summary>
        /// <returns></returns>
        int TotalMonikerCount();
    }
}
