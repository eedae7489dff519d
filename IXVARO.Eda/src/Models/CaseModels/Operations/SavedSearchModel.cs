/*
 * Gives access to a case's saved searches and their results by passing each call to the
 * saved-search repository. The results include inventory ids, size and count totals, names and hit
 * counts. Only UpdateSavedSearch does more: it reads the filters currently stored for the search
 * through the case's saved-search filter model and passes them to the repository together with the
 * updated search.
 */
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Search;
using IXVARO.EdaData.Tagging;
using IXVARO.EdaRepository.CaseRepos.Operations;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    sealed class SavedSearchModel : ISavedSearchModel
    {
        #region Members

        /// <summary>
        /// Used only by UpdateSavedSearch, to reach the case's saved-search filter model.
        /// </summary>
        readonly IEdaCase EdaCase;
        readonly ISavedSearchRepository SavedSearchRepo;

        #endregion Members

        #region Construction

        internal SavedSearchModel(ISavedSearchRepository savedSearchRepository, IEdaCase edaCase)
        {
            SavedSearchRepo = savedSearchRepository;
            EdaCase = edaCase;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the repository's result, not the object passed in, so any values the repository
        /// assigns show up only on the returned instance.
        /// </summary>
        public SavedSearch AddSavedSearch(SavedSearch newSearch)
        {
            return SavedSearchRepo.AddSavedSearch(newSearch);
        }

        public ICollection<SavedSearch> GetAllSavedSearches()
        {
            return SavedSearchRepo.GetAllSavedSearches();
        }

        public ICollection<int> GetInventoryIdSearchResults(int searchId)
        {
            return SavedSearchRepo.GetInventoryIdSearchResults(searchId);
        }

        public ICollection<int> GetInventoryIdsFromSearchesResults(IEnumerable<int> searchIds)
        {
            return SavedSearchRepo.GetInventoryIdsFromSearchesResults(searchIds);
        }

        public ICollection<InventoryItemSizeAndCounts> GetInventoryItemCountsForSearch(int searchId)
        {
            return SavedSearchRepo.GetInventoryItemCountsForSearch(searchId);
        }

        /// <summary>
        /// Narrows the counts to one custodian across several searches; the repository handles an
        /// empty search list.
        /// </summary>
        public ICollection<InventoryItemSizeAndCounts> GetInventoryItemCountsForSearches(int custodianId, IEnumerable<int> searchIds)
        {
            return SavedSearchRepo.GetInventoryItemCountsForSearches(custodianId, searchIds);
        }

        public ICollection<SavedSearch> GetPendingSearches()
        {
            return SavedSearchRepo.GetPendingSearches();
        }

        public SavedSearch GetSavedSearch(int searchId)
        {
            return SavedSearchRepo.GetSavedSearch(searchId);
        }

        public ICollection<SavedSearch> GetSavedSearchesForTagFilter(int tagId)
        {
            return SavedSearchRepo.GetSavedSearchesForTagFilter(tagId);
        }

        public ICollection<int> GetSearchIdsForUndeletedSearches(IEnumerable<int> searchIds)
        {
            return SavedSearchRepo.GetSearchIdsForUndeletedSearches(searchIds);
        }

        public ICollection<SavedSearchName> GetSearchNamesForState(SavedSearchState searchState)
        {
            return SavedSearchRepo.GetSearchNamesForState(searchState);
        }

        public ICollection<SavedSearchName> GetSearchTerms(IEnumerable<int> searchIds)
        {
            return SavedSearchRepo.GetSearchTerms(searchIds);
        }

        public ICollection<SavedSearch> GetUncompletedSavedSearches(IEnumerable<int> searchIds)
        {
            return SavedSearchRepo.GetUncompletedSavedSearches(searchIds);
        }

        public ICollection<SavedSearchName> GetUndeletedSearchNames()
        {
            return SavedSearchRepo.GetUndeletedSearchNames();
        }

        public int GetUniqueHitCount()
        {
            return SavedSearchRepo.GetUniqueHitCount();
        }

        public ICollection<int> GetUniqueInventoryIdsForSearches(IEnumerable<int> savedSearchIds)
        {
            return SavedSearchRepo.GetUniqueInventoryIdsForSearches(savedSearchIds);
        }

        /// <summary>
        /// The filters sent are the ones stored for this search's ID, not any filter state held on
        /// updatedSavedSearch, so filter changes need to be stored through SetFilters before this
        /// call.
        /// </summary>
        public SavedSearch UpdateSavedSearch(SavedSearch updatedSavedSearch)
        {
            // Looks up the filters by ID, so the search must already exist in storage; for an
            // unsaved search this gives only whatever the repository returns for that ID.
            var savedSearchFilters = EdaCase.SavedSearchFilterModel.GetSearchFiltersForSavedSearch(updatedSavedSearch.ID);
            return SavedSearchRepo.UpdateSavedSearch(updatedSavedSearch, savedSearchFilters);
        }
        #endregion
    }
}
