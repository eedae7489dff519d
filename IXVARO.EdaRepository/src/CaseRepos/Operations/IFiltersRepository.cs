/*
 * Declares the contract for filter definitions and the item ids they match. Definitions are
 * created, fetched by id or name, updated and deleted. A set of paged members returns int ids per
 * filter kind (custom hash, date range, duplicates, file type, language, NIST, sender domain),
 * each taking page and perPage. Statistics members work per filter name or across all filters, and
 * SetItemsIsFiltered takes named filters with a processing session id.
 */
using System;
using System.Collections.Generic;
using IXVARO.EdaData.Filtering;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    public interface IFiltersRepository
    {
        /// <summary>
        /// Both dates are nullable here, whereas GetPagedDateRangeFilterItems takes non-null dates,
        /// so a caller must supply both dates when paging.
        /// </summary>
        int AddDateRangeFilter(DateTime? startDate, DateTime? endDate, bool includeItems);
        void AddDefinition(FilterDefinition filterDefinition);
        void AddDefinitions(IEnumerable<FilterDefinition> filterDefsToAdd);
        void UpdateProcessingSessionId(int oldProcSessId, int newProcSessId);
        IEnumerable<int> GetFilterSessionItems(int procSessId);
        void CreateAndInitializeFiltersForNewCase(IEnumerable<string> filterNames);
        void DeleteFilterDefinitions(IEnumerable<FilterDefinition> filterDefinitions);
        ICollection<string> GetCustomFileHashes(int maxNumberToRetrieve);
        FilterDefinition GetFilterDefinition(int id);
        /// <summary>
        /// GetFilterDefinition returns one definition for a name, while GetFilterDefinitions
        /// returns a collection for one name.
        /// </summary>
        FilterDefinition GetFilterDefinition(string filterName);
        ICollection<FilterDefinition> GetFilterDefinitions(string filterName);
        ICollection<int> GetPagedCustomFileHashFilterItems(int page, int perPage);
        ICollection<int> GetPagedDateRangeFilterItems(DateTime startDate, DateTime endDate, int page, int perPage);
        ICollection<int> GetPagedDuplicatesFilterItems(int page, int perPage);
        ICollection<int> GetPagedFileTypeFilterItems(FilterDefinition filterDefinition, int page, int perPage);
        ICollection<int> GetPagedLanguageFilterItems(FilterDefinition filterDefinition, int page, int perPage);
        ICollection<int> GetPagedNistFilterItems(int page, int perPage);
        ICollection<int> GetPagedSenderDomainFilterItems(FilterDefinition filterDefinition, int page, int perPage);
        ICollection<FilterDefinition> GetTopFilterDefinitionsByFamilyCount(int numberOfFiltersToGet);
        ICollection<FilterDefinition> GetTopFilterDefinitionsBySize(int numberOfFiltersToGet);
        bool IsFilterExcludingItems(string filterName, bool includeItemsValue);
        /// <summary>
        /// Both this and SetItemsIsFiltered take ignoredContainerFileTypes as an int collection.
        /// </summary>
        void SetFiltersStatistics(ICollection<int> ignoredContainerFileTypes);
        void SetItemsIsFiltered(IEnumerable<string> filterNamesToUpdate, ICollection<int> ignoredContainerFileTypes, int procSessId);
        void UpdateDateRangeFilterDefinition(FilterDefinition filterDefinition);
        void UpdateFilterDefinitionStatistics(string filterName);
        void UpdateFilterStatistics(string filterName);
        void UpdateIncludeItemsValue(IEnumerable<FilterDefinition> filterDefsToUpdate);
    }
}
