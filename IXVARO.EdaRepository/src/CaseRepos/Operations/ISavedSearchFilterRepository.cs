using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Search;


namespace IXVARO.EdaRepository.CaseRepos.Operations
{
	/// <summary>
	/// Contract for reading and writing the include and exclude filters attached to saved searches.
	/// </summary>
	public interface ISavedSearchFilterRepository
	{
		ICollection<SavedSearchFilter> GetAllSearchFilters();

		/// <summary>
		/// Get all include/exclude filters for the specified search ids by type
		/// </summary>
		/// <param name="filterType">The included or excluded filter types</param>
		/// <param name="savedSearchIds">One or more search ids</param>
		/// <returns>Search filters</returns>
		ICollection<SavedSearchFilter> GetFiltersForSavedSearchIdsAndByType(SavedSearchFilterType filterType, IEnumerable<int> savedSearchIds);

		/// <summary>
		/// Get both included and excluded filters for a search
		/// </summary>
		/// <param name="savedSearchId">The search id</param>
		/// <returns>A collection of filters related to the search id</returns>
		ICollection<SavedSearchFilter> GetSearchFiltersForSavedSearch(int savedSearchId);

		/// <summary>
		/// Get included or excluded filters for a search by type
		/// </summary>
		/// <param name="savedSearchId">The search id</param>
		/// <param name="savedSearchFiltertype">The filter type to load, either included of excluded</param>
		/// <returns>A collection of filters related to the search id and filtertype</returns>
		ICollection<SavedSearchFilter> GetSearchFiltersForSavedSearchByType(int savedSearchId, SavedSearchFilterType savedSearchFiltertype);

		/// <summary>
		/// Same as the per-search lookup but for several searches at once, with filters of both
		/// types together.
		/// </summary>
		ICollection<SavedSearchFilter> GetSearchFiltersForSavedSearches(IEnumerable<int> savedSearchIds);

		/// <summary>
		/// Replaces the filters for one search; the type argument and the two id lists arrive
		/// together, so a caller should keep them consistent with each other.
		/// </summary>
		void SetFilters(int savedSearchId, SavedSearchFilterType savedSearchFiltertype, IEnumerable<int> includedFilterIds, IEnumerable<int> excludedFilterIds);

		/// <summary>
		/// Writes label changes for filters that already exist; it adds no new filters.
		/// </summary>
		void UpdateFiltersLabel(IEnumerable<SavedSearchFilter> filtersToUpdate);

	}
}
