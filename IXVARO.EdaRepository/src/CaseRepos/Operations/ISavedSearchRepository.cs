using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Search;


namespace IXVARO.EdaRepository.CaseRepos.Operations
{
	/// <summary>
	/// Contract for saved searches, their result inventory ids, hit counts and states.
	/// </summary>
	public interface ISavedSearchRepository
	{
		/// <summary>
		/// Adds a new saved search. Returns the saved search, now having an actual id
		/// from the database.
		/// </summary>
		SavedSearch AddSavedSearch(SavedSearch newSearch);

		/// <summary>
		/// Gets all of the saved search records in the database
		/// </summary>
		ICollection<SavedSearch> GetAllSavedSearches();

		/// <summary>
		/// Gets the inventoryIds for a specified search
		/// </summary>
		ICollection<int> GetInventoryIdSearchResults(int searchId);

		/// <summary>
		/// Gets the inventory ids for a single or a list of searches
		/// </summary>
		ICollection<int> GetInventoryIdsFromSearchesResults(IEnumerable<int> searchIds);

		/// <summary>
		/// Item sizes and counts for the inventory hits of one search.
		/// </summary>
		ICollection<InventoryItemSizeAndCounts> GetInventoryItemCountsForSearch(int searchId);

		/// <summary>
		/// Same counts limited to one custodian across several searches.
		/// </summary>
		ICollection<InventoryItemSizeAndCounts> GetInventoryItemCountsForSearches(int custodianId, IEnumerable<int> searchIds);

		/// <summary>
		/// Gets all saved searches which are in a pending state
		/// </summary>
		ICollection<SavedSearch> GetPendingSearches();

		/// <summary>
		/// Get a single saved search from the database
		/// </summary>
		SavedSearch GetSavedSearch(int searchId);

		/// <summary>
		/// Get a all saved searches from the database which include a tagId
		/// in their filters.
		/// </summary>
		ICollection<SavedSearch> GetSavedSearchesForTagFilter(int tagId);

		/// <summary>
		/// Gets the searchIds for searches which haven't been deleted
		/// </summary>
		ICollection<int> GetSearchIdsForUndeletedSearches(IEnumerable<int> searchIds);

		/// <summary>
		/// Returns only names for searches in the given state, lighter than loading whole searches.
		/// </summary>
		ICollection<SavedSearchName> GetSearchNamesForState(SavedSearchState searchState);

		/// <summary>
		/// Get all search terms for a collection of searches
		/// </summary>
		ICollection<SavedSearchName> GetSearchTerms(IEnumerable<int> searchIds);

		/// <summary>
		/// Get all uncompleted searches from a collection of saved search ids
		/// </summary>
		ICollection<SavedSearch> GetUncompletedSavedSearches(IEnumerable<int> searchIds);

		/// <summary>
		/// Names of every search not marked deleted.
		/// </summary>
		ICollection<SavedSearchName> GetUndeletedSearchNames();

		/// <summary>
		/// Get the count of InventoryIds for all Saved Search Inventory results
		/// </summary>
		/// <returns>Count</returns>
		int GetUniqueHitCount();

		/// <summary>
		/// Inventory ids from several searches, each id appearing once even when more than one
		/// search hit it.
		/// </summary>
		ICollection<int> GetUniqueInventoryIdsForSearches(IEnumerable<int> savedSearchIds);

		/// <summary>
		/// Update an existing saved search and its filters
		/// </summary>
		/// <param name="updatedSavedSearch">The updated saved search</param>
		/// <param name="searchFilters">The updated saved search filters</param>
		SavedSearch UpdateSavedSearch(SavedSearch updatedSavedSearch, ICollection<SavedSearchFilter> searchFilters);
	}
}
