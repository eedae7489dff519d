using System;
using System.Collections.Generic;
using IXVARO.EdaData.WebExplore;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    /// <summary>
    /// Defines the public methods available for IWebExploreSavedCriteriaModel
    /// </summary>
    public interface IWebExploreSavedCriteriaModel
    {
        /// <summary>
        /// Deletes the saved searches of all users.
        /// </summary>
        void DeleteAllSearches();
        /// <summary>
        /// Deletes the saved search for a given user id and name.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="name">The name.</param>
        void DeleteExploreSavedSearch(Guid userId, string name);
        /// <summary>
        /// Gets the count of saved searches.
        /// </summary>
        /// <returns>System.Int32.</returns>
        int GetCountOfSavedSearches();
        /// <summary>
        /// Returns the saved search associated with the specified user id and name.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="name">The name.</param>
        /// <returns>IXVARO.EdaData.WebExplore.WebExploreSavedCriteria.</returns>
        WebExploreSavedCriteria GetExploreSavedSearch(Guid userId, string name);
        /// <summary>
        /// Gets the explore saved search names.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <returns>A collection of the saved search names.</returns>
        ICollection<string> GetExploreSavedSearchNames(Guid userId);
        /// <summary>
        /// Saves the explore saved search.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="name">The name.</param>
        /// <param name="newCriteria">The new criteria.</param>
        /// <param name="overwrite">The overwrite.</param>
        void SaveExploreSavedSearch(Guid userId, string name, WebExploreSavedCriteria newCriteria, bool overwrite = false);
    }
}
