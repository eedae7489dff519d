/*
 * Reads and writes the filters attached to saved searches, honouring each search's per-type enable
 * flags. Single-type lookups check the flag first and query the repository only when the type is
 * enabled. The all-types lookup fetches every filter for the search at once and keeps only the
 * enabled types in memory. Writing filters stores the included and excluded ids through the
 * repository, then notifies the saved search that it changed.
 */
using System.Collections.Generic;
using System.Linq;

using IXVARO.EdaData;
using IXVARO.EdaData.Search;
using IXVARO.EdaRepository.CaseRepos.Operations;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    sealed class SavedSearchFilterModel : ISavedSearchFilterModel
    {
        #region Members

        readonly ISavedSearchFilterRepository SavedSearchFilterRepo;

        #endregion Members

        #region Construction

        internal SavedSearchFilterModel(ISavedSearchFilterRepository savedSearchFilterRepository)
        {
            SavedSearchFilterRepo = savedSearchFilterRepository;
        }

        #endregion Construction

        #region Methods

        /// <summary>
        /// A disabled filter type yields a new empty list without any repository call, so callers
        /// can always add to or count the result.
        /// </summary>
        public ICollection<SavedSearchFilter> GetActiveFilters(SavedSearch savedSearch, SavedSearchFilterType filterType)
        {
            if (!savedSearch.IsFilterEnabled(filterType))
                return new List<SavedSearchFilter>();

            return SavedSearchFilterRepo.GetSearchFiltersForSavedSearchByType(savedSearch.ID, filterType);
        }

        /// <summary>
        /// Uses one repository fetch for all of the search's filters and then filters in memory,
        /// rather than making one query per type.
        /// </summary>
        public ICollection<SavedSearchFilter> GetAllActiveFiltersForSavedSearch(SavedSearch savedSearch)
        {
            var savedSearchFilters = SavedSearchFilterRepo.GetSearchFiltersForSavedSearch(savedSearch.ID);

            // Results come out grouped in this fixed order: Custodian, Tags, OtherSearch,
            // ImportSession, Export, Folder, File. A filter whose type is not one of these seven
            // is never returned. ToList runs the deferred Where chains a single time over the
            // fetched collection.
            return GetActiveFilters(savedSearchFilters, savedSearch.IsCustodianFilterEnabled, SavedSearchFilterType.Custodian)
                .Concat(GetActiveFilters(savedSearchFilters, savedSearch.IsTagsFilterEnabled, SavedSearchFilterType.Tags))
                .Concat(GetActiveFilters(savedSearchFilters, savedSearch.IsOtherSearchFilterEnabled, SavedSearchFilterType.OtherSearch))
                .Concat(GetActiveFilters(savedSearchFilters, savedSearch.IsImportSessionFilterEnabled, SavedSearchFilterType.ImportSession))
                .Concat(GetActiveFilters(savedSearchFilters, savedSearch.IsExportFilterEnabled, SavedSearchFilterType.Export))
                .Concat(GetActiveFilters(savedSearchFilters, savedSearch.IsFolderFilterEnabled, SavedSearchFilterType.Folder))
                .Concat(GetActiveFilters(savedSearchFilters, savedSearch.IsFileFilterEnabled, SavedSearchFilterType.File))
                .ToList();
        }

        public ICollection<SavedSearchFilter> GetAllSearchFilters()
        {
            return SavedSearchFilterRepo.GetAllSearchFilters();
        }

        public ICollection<SavedSearchFilter> GetFiltersForSavedSearchIdsAndByType(SavedSearchFilterType filterType, IEnumerable<int> savedSearchIds)
        {
            return SavedSearchFilterRepo.GetFiltersForSavedSearchIdsAndByType(filterType, savedSearchIds);
        }

        public ICollection<SavedSearchFilter> GetSearchFiltersForSavedSearch(int savedSearchId)
        {
            return SavedSearchFilterRepo.GetSearchFiltersForSavedSearch(savedSearchId);
        }

        public ICollection<SavedSearchFilter> GetSearchFiltersForSavedSearches(IEnumerable<int> savedSearchIds)
        {
            return SavedSearchFilterRepo.GetSearchFiltersForSavedSearches(savedSearchIds);
        }

        /// <summary>
        /// Convenience form: includes just the one id and excludes none. Example: filterId 12
        /// becomes included [12] and excluded empty.
        /// </summary>
        public void SetFilters(SavedSearch savedSearch, SavedSearchFilterType savedSearchFiltertype, int filterId)
        {
            SetFilters(savedSearch, savedSearchFiltertype, new[] { filterId }, Enumerable.Empty<int>());
        }

        public void SetFilters(SavedSearch savedSearch, SavedSearchFilterType savedSearchFiltertype, IEnumerable<int> includedFilterIds, IEnumerable<int> excludedFilterIds)
        {
            // The repository is written first so that SearchChanged runs only after the new
            // filters are stored.
            SavedSearchFilterRepo.SetFilters(savedSearch.ID, savedSearchFiltertype, includedFilterIds, excludedFilterIds);

            savedSearch.SearchChanged();
        }

        public void UpdateFiltersLabel(IEnumerable<SavedSearchFilter> filtersToUpdate)
        {
            SavedSearchFilterRepo.UpdateFiltersLabel(filtersToUpdate);
        }

        /// <summary>
        /// Returns a lazy sequence; nothing is filtered until the caller enumerates it.
        /// </summary>
        private IEnumerable<SavedSearchFilter> GetActiveFilters(IEnumerable<SavedSearchFilter> allFilters, bool isFilterActive, SavedSearchFilterType filterType)
        {
            if (!isFilterActive)
                return Enumerable.Empty<SavedSearchFilter>();

            return allFilters.Where(f => f.FilterType == filterType);
        }

        #endregion Methods
    }
}
