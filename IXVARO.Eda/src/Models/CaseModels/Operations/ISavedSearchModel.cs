/*
 * Declares the saved search contract: adding, fetching and updating searches, and listing pending,
 * uncompleted or undeleted ones. It also reads their inventory id results, names, terms, and item
 * sizes and counts, singly or across several search ids.
 */
using System.Collections.Generic;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData;
using IXVARO.EdaData.Search;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    public interface ISavedSearchModel
    {
        /// <summary>
        /// Adding and updating both take a SavedSearch and return a SavedSearch.
        /// </summary>
        SavedSearch AddSavedSearch(SavedSearch newSearch);
        ICollection<SavedSearch> GetAllSavedSearches();
        ICollection<int> GetInventoryIdSearchResults(int searchId);
        ICollection<int> GetInventoryIdsFromSearchesResults(IEnumerable<int> searchIds);
        ICollection<InventoryItemSizeAndCounts> GetInventoryItemCountsForSearch(int searchId);
        /// <summary>
        /// Unlike the single-search form above, this one also takes a custodianId.
        /// </summary>
        ICollection<InventoryItemSizeAndCounts> GetInventoryItemCountsForSearches(int custodianId, IEnumerable<int> searchIds);
        ICollection<SavedSearch> GetPendingSearches();
        SavedSearch GetSavedSearch(int searchId);
        ICollection<SavedSearch> GetSavedSearchesForTagFilter(int tagId);
        ICollection<int> GetSearchIdsForUndeletedSearches(IEnumerable<int> searchIds);
        ICollection<SavedSearchName> GetSearchNamesForState(SavedSearchState searchState);
        ICollection<SavedSearchName> GetSearchTerms(IEnumerable<int> searchIds);
        ICollection<SavedSearch> GetUncompletedSavedSearches(IEnumerable<int> searchIds);
        ICollection<SavedSearchName> GetUndeletedSearchNames();
        int GetUniqueHitCount();
        ICollection<int> GetUniqueInventoryIdsForSearches(IEnumerable<int> savedSearchIds);
        SavedSearch UpdateSavedSearch(SavedSearch updatedSavedSearch);
    }
}
