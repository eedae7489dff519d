/*
 * Manages saved Web Explore search criteria keyed by user ID and name, delegating reads, deletes
 * and counts to the injected repository. Saving is the one method with its own logic: it looks up
 * an existing search first and then either adds a new record or updates the existing one.
 */
using IXVARO.EdaData.WebExplore;
using IXVARO.EdaRepository.CaseRepos.Operations;
using System;
using System.Collections.Generic;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    internal sealed class WebExploreSavedCriteriaModel : IWebExploreSavedCriteriaModel
    {
        #region Private Members

        private readonly IWebExploreSavedCriteriaRepository WebExploreRepo;

        #endregion Private Members

        #region Constructor

        internal WebExploreSavedCriteriaModel(IWebExploreSavedCriteriaRepository webExploreSavedCriteriaRepository)
        {
            WebExploreRepo = webExploreSavedCriteriaRepository;
        }

        #endregion Constructor

        #region Public Methods

        public void DeleteAllSearches()
        {
            WebExploreRepo.DeleteAllSearches();
        }

        public void DeleteExploreSavedSearch(Guid userId, string name)
        {
            WebExploreRepo.DeleteExploreSavedSearch(userId, name);
        }

        public int GetCountOfSavedSearches()
        {
            return WebExploreRepo.GetCountOfSavedSearches();
        }

        public WebExploreSavedCriteria GetExploreSavedSearch(Guid userId, string name)
        {
            return WebExploreRepo.GetExploreSavedSearch(userId, name);
        }

        public ICollection<string> GetExploreSavedSearchNames(Guid userId)
        {
            return WebExploreRepo.GetExploreSavedSearchNames(userId);
        }

        public void SaveExploreSavedSearch(Guid userId, string name, WebExploreSavedCriteria newCriteria, bool overwrite = false)
        {
            WebExploreSavedCriteria search = WebExploreRepo.GetExploreSavedSearch(userId, name);

            // An add happens when no search with that user and name exists, and also when
            // overwrite is false even if one does. Only an existing search with overwrite true is
            // updated in place by its Id. For example, saving "Q1" twice with the default
            // overwrite calls AddExploreSavedSearch both times.
            if (search == null || overwrite == false)
            {
                WebExploreRepo.AddExploreSavedSearch(userId, name, newCriteria);
            }
            else
            {
                WebExploreRepo.UpdateExploreSavedSearch(search.Id, newCriteria);
            }
        }

        #endregion Public Methods
    }
}
