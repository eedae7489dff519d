/*
 * Declares the contract for filters attached to saved searches: reading active or all filters per
 * search, per type or for sets of search ids, setting them, and updating their labels.
 */
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Search;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    public interface ISavedSearchFilterModel
    {
        ICollection<SavedSearchFilter> GetActiveFilters(SavedSearch savedSearch, SavedSearchFilterType filterType);
        ICollection<SavedSearchFilter> GetAllActiveFiltersForSavedSearch(SavedSearch savedSearch);
        ICollection<SavedSearchFilter> GetAllSearchFilters();
        ICollection<SavedSearchFilter> GetFiltersForSavedSearchIdsAndByType(SavedSearchFilterType filterType, IEnumerable<int> savedSearchIds);
        ICollection<SavedSearchFilter> GetSearchFiltersForSavedSearch(int savedSearchId);
        ICollection<SavedSearchFilter> GetSearchFiltersForSavedSearches(IEnumerable<int> savedSearchIds);
        /// <summary>
        /// One overload sets a single filter id for a type; the other takes separate sequences of
        /// included and excluded filter ids.
        /// </summary>
        void SetFilters(SavedSearch savedSearch, SavedSearchFilterType savedSearchFiltertype, int filterId);
        void SetFilters(SavedSearch savedSearch, SavedSearchFilterType savedSearchFiltertype, IEnumerable<int> includedFilterIds, IEnumerable<int> excludedFilterIds);
        void UpdateFiltersLabel(IEnumerable<SavedSearchFilter> filtersToUpdate);
    }
}
