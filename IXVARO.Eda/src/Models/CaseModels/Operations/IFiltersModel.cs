/*
 * Declares two contracts for case filtering. IFiltersModel manages filter definitions: adding and
 * deleting date range filters, adding default file type definitions, reading and paging filtered
 * items, resolving filters for a processing session, and updating include-items settings and
 * statistics. IFiltersProvider exposes the individual filter objects along with included,
 * excluded, container and total item counts and sizes. IFiltersModel hands out an IFiltersProvider
 * through its Filters property.
 */
using System;
using System.Collections.Generic;
using IXVARO.Eda.Filters;
using IXVARO.EdaData.Filtering;
using IXVARO.EdaData.Management;
using IXVARO.EdaData.Inventory;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    public interface IFiltersModel
    {
        /// <summary>
        /// Read-only; gives access to the IFiltersProvider and its counts and sizes.
        /// </summary>
        IFiltersProvider Filters
        {
            get;
        }

        /// <summary>
        /// Both dates are nullable; includeItems defaults to true and queueResolveFilters to false,
        /// and the latter flag also appears on AddDefaultFileTypeFilterDefinitions.
        /// </summary>
        FilterDefinition AddDateRangeFilter(DateTime? startDate, DateTime? endDate, bool includeItems = true, bool queueResolveFilters = false);
        void AddDefaultFileTypeFilterDefinitions(IEnumerable<EdaDefaultFileTypeFilter> defaults, bool queueResolveFilters = false);
        void AddDefinition(FilterDefinition filterDefinition);
        void AddDefinitions(IEnumerable<FilterDefinition> filterDefsToAdd);
        void CreateAndInitializeFiltersForNewCase(bool applyDefaultFileTypeFilters);
        void DeleteAllDateRangeFilters();
        void DeleteDateRangeFilter(FilterDefinition filterDefinition);
        void DeleteDateRangeFilters(IEnumerable<FilterDefinition> filterDefinitions);
        /// <summary>
        /// maxNumberToRetrieve defaults to -1 when omitted.
        /// </summary>
        ICollection<string> GetCustomFileHashes(int maxNumberToRetrieve = -1);
        DateTime GetDateRangeFilterAdjustedEndDate(FilterDefinition filterDefinition);
        DateTime GetDateRangeFilterAdjustedStartDate(FilterDefinition filterDefinition);
        FilterDefinition GetFilterDefinition(int id);
        FilterDefinition GetFilterDefinition(string filterName);
        ICollection<FilterDefinition> GetFilterDefinitions(string filterName);
        /// <summary>
        /// Pages by page number and page size for one FilterDefinition.
        /// </summary>
        ICollection<int> GetFilteredItemIdsPaged(FilterDefinition filterDefinition, int page, int perPage);
        IEnumerable<int> GetFilterSessionItems(int procSessId);
        void UpdateProcessingSessionId(int oldProcSessId, int newProcSessId);
        ICollection<InventoryItem> GetItemsRemaining(FilterDefinition filterDefinition);
        ICollection<int> GetSearchableItems(DateTime? startDate, DateTime? endDate);
        ICollection<FilterDefinition> GetTopFilterDefinitionsByFamilyCount(int numberOfFiltersToGet);
        ICollection<FilterDefinition> GetTopFilterDefinitionsBySize(int numberOfFiltersToGet);
        bool IsFilterExcludingItems(string filterName, bool includeItemsValue);
        /// <summary>
        /// procSessId defaults to 0; UpdateProcessingSessionId takes an old and a new id of the
        /// same kind.
        /// </summary>
        void ResolveFilters(int procSessId = 0);
        void SetIncludeItems(FilterDefinition filterDefinition);
        void SetIncludeItems(IEnumerable<FilterDefinition> filterDefinitions);
        void UpdateDateRangeFilterDefinition(FilterDefinition filterDefinition);
        void UpdateFileTypeFiltersFromFTM();
        void UpdateFilterDefinitionStatistics(string filterName);
        /// <summary>
        /// auditChanges defaults to true when omitted.
        /// </summary>
        void UpdateIncludeItemsValue(IEnumerable<FilterDefinition> filterDefsToUpdate, bool auditChanges = true);

    }

    public interface IFiltersProvider
    {
        /// <summary>
        /// Included, excluded and container counts and sizes are settable, while the total counts
        /// and sizes below have only getters; counts are int and sizes are double.
        /// </summary>
        int ItemsContainerCount { get; set; }
        double ItemsContainerSize { get; set; }
        int ItemsExcludedCount { get; set; }
        int ItemsExcludedFamilyCount { get; set; }
        double ItemsExcludedFamilySize { get; set; }
        double ItemsExcludedSize { get; set; }
        int ItemsIncludedCount { get; set; }
        int ItemsIncludedFamilyCount { get; set; }
        double ItemsIncludedFamilySize { get; set; }
        double ItemsIncludedSize { get; set; }
        ICollection<IXVARO.Eda.Filters.Filter> AllFilters { get; }
        CustomFileHashFilter CustomFileHashFilter { get; }
        DateRangeFilter DateRangeFilter { get; }
        DuplicatesFilter DuplicatesFilter { get; }
        FileTypeFilter FileTypeFilter { get; }
        ICollection<int> IgnoredContainerFileTypes { get; }
        int ItemsTotalCount { get; }
        int ItemsTotalFamilyCount { get; }
        double ItemsTotalFamilySize { get; }
        double ItemsTotalSize { get; }
        LanguageFilter LanguageFilter { get; }
        NistFilter NistFilter { get; }
        SenderDomainFilter SenderDomainFilter { get; }
    }
}
