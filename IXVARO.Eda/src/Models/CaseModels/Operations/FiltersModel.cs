/*
 * Manages a case's filter definitions and works out which inventory items they filter out. Changes
 * to definitions (adding date ranges, applying default file type settings, deleting, toggling
 * include/exclude) go through the filters repository, are audited, and mark the
 * Filters_LastModified time stamp. Most of them also queue a ResolveFilters job, which later runs
 * ResolveFilters to recompute filtered flags and statistics. Paged and "remaining item" queries
 * turn each definition into a repository or inventory query by its FilterType string, with date
 * range bounds widened to whole days first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Linq;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.Logging;
using IXVARO.Eda.Filters;
using IXVARO.Eda.Management;
using IXVARO.Eda.Repositories;
using IXVARO.Eda.Util;
using IXVARO.EdaData;
using IXVARO.EdaData.Audit;
using IXVARO.EdaData.Filtering;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Management;
using IXVARO.EdaRepository.CaseRepos;
using IXVARO.EdaRepository.CaseRepos.Operations;
using IXVARO.FileIdentification;
using IXVARO.IxvaroInterop.FileTypeManagement;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    /// <summary>
    /// Holds no filter state itself apart from the lazily built provider; definitions, statistics
    /// and flags all live behind the repositories and the case.
    /// </summary>
    internal sealed class FiltersModel : IFiltersModel
    {
        private readonly IAuditRepository AuditRepo;
        private readonly IEdaCase EdaCase;
        private readonly IFiltersRepository FiltersRepo;
        /// <summary>
        /// Not set by the constructor; the Filters property creates it on first access and reuses
        /// it afterwards.
        /// </summary>
        private IFiltersProvider filtersProvider;

        internal FiltersModel(IFiltersRepository filtersRepository, IAuditRepository auditRepository, IEdaCase edaCase)
        {
            FiltersRepo = filtersRepository;
            AuditRepo = auditRepository;
            EdaCase = edaCase;
        }

        public IFiltersProvider Filters
        {
            get { return filtersProvider ?? (filtersProvider = new FiltersProvider(EdaCase)); }
        }

        /// <summary>
        /// A returned id of zero means the repository created nothing, so the method returns null
        /// and skips the statistics, time stamp, job and audit. The audit records the definition as
        /// read back from the repository, not the arguments.
        /// </summary>
        public FilterDefinition AddDateRangeFilter(DateTime? startDate, DateTime? endDate, bool includeItems = true, bool queueResolveFilters = false)
        {
            var id = FiltersRepo.AddDateRangeFilter(startDate, endDate, includeItems);

            if (id == 0)
                return null;

            UpdateFilterDefinitionStatistics("DateRangeFilter");
            var newFilterDefinition = GetFilterDefinition(id);
            new TimeStampRepository(EdaCase).SetTimeStamp(TimeStampRepository.TimeStampKeys.Filters_LastModified);
            if (queueResolveFilters)
            {
                // Only queued when asked for, so several filters can be added before a single
                // resolve job is queued.
                EdaCase.JobsModel.AddJob(Activities.ResolveFilters);
            }

            AuditRepo.AddAudit(AuditAction.CreateNew, newFilterDefinition.FilterType, newFilterDefinition.Id, string.Empty, value: newFilterDefinition.Value);

            return newFilterDefinition;
        }

        public void AddDefaultFileTypeFilterDefinitions(IEnumerable<EdaDefaultFileTypeFilter> defaults, bool queueResolveFilters = false)
        {
            // Turbo import cases keep their file type settings in the file type management
            // database instead (see UpdateFileTypeFiltersFromFTM), so defaults are not applied to
            // them.
            if (defaults.IsNullOrEmpty()) return;
            if (EdaCase.Properties.IsTurboImportProcessing) return;

            // Keyed by file type id; ToDictionary throws if two stored file type definitions share
            // a ValueID.
            var existingFilterDefinitions = GetFilterDefinitions("FileTypeFilter").ToDictionary(p => p.ValueID);
            var newFilterDefinitions = new List<FilterDefinition>();
            var existingFilterDefinitionsToUpdate = new List<FilterDefinition>();

            foreach (var defFilter in defaults)
            {
                FilterDefinition filterDefinition;
                if (existingFilterDefinitions.ContainsKey(defFilter.FileTypeId))
                {
                    filterDefinition = existingFilterDefinitions[defFilter.FileTypeId];
                    // Existing definitions are only rewritten when the include flag really
                    // differs, so unchanged types produce no update and no audit entry.
                    if (filterDefinition.IncludeItems != defFilter.Include)
                    {
                        filterDefinition.IncludeItems = defFilter.Include;
                        existingFilterDefinitionsToUpdate.Add(filterDefinition);
                    }
                }
                else
                {
                    // New definitions have no Id yet; the repository assigns it when they are
                    // added below.
                    filterDefinition = new FilterDefinition()
                    {
                        IncludeItems = defFilter.Include,
                        FilterType = "FileTypeFilter",
                        Value = IXVARO.Eda.Util.Dps.GetFileTypeDescription(defFilter.FileTypeId),
                        ValueID = defFilter.FileTypeId
                    };

                    newFilterDefinitions.Add(filterDefinition);
                }
            }

            FiltersRepo.UpdateIncludeItemsValue(existingFilterDefinitionsToUpdate);
            AddDefinitions(newFilterDefinitions);

            // Reads the definitions again so the audit entries carry the Ids the repository
            // assigned to the new ones. For example, a default for a type not yet in the case is
            // audited with the Id it received from AddDefinitions.
            existingFilterDefinitions = GetFilterDefinitions("FileTypeFilter").ToDictionary(p => p.ValueID);
            foreach (var valueId in existingFilterDefinitionsToUpdate.Concat(newFilterDefinitions).Select(x => x.ValueID))
            {
                var existingFilter = existingFilterDefinitions[valueId];
                AuditRepo.QueueAudit(AuditAction.UpdateIncludeDontIncludeValue, existingFilter.FilterType, existingFilter.Id, existingFilter.Value, existingFilter.IncludeItems.ToString());
            }

            // Audits are queued per definition and written together in one SaveAll call.
            AuditRepo.SaveAll();

            if (queueResolveFilters)
            {
                EdaCase.JobsModel.AddJob(Activities.ResolveFilters);
            }

            EdaCase.TimeStamps.SetTimeStamp(TimeStampRepository.TimeStampKeys.Filters_LastModified);
        }

        public void AddDefinition(FilterDefinition filterDefinition)
        {
            FiltersRepo.AddDefinition(filterDefinition);
        }

        public void AddDefinitions(IEnumerable<FilterDefinition> filterDefsToAdd)
        {
            FiltersRepo.AddDefinitions(filterDefsToAdd);
        }

        /// <summary>
        /// Initializes a row for every filter the provider knows about, then optionally applies
        /// environment default file type settings.
        /// </summary>
        public void CreateAndInitializeFiltersForNewCase(bool applyDefaultFileTypeFilters)
        {
            var filterNames = Filters.AllFilters.Select(x => x.FilterName).ToList();
            FiltersRepo.CreateAndInitializeFiltersForNewCase(filterNames);

            // Defaults are applied only when the provider actually has a FileTypeFilter and the
            // case is not turbo import processing.
            if (applyDefaultFileTypeFilters && filterNames.Contains("FileTypeFilter") && !EdaCase.Properties.IsTurboImportProcessing)
            {
                var defaultFilters = EdaCase.EdaEnvironment.EdaDefaultFileTypeFilters.GetDefaultFilters();
                AddDefaultFileTypeFilterDefinitions(defaultFilters);
                EdaCase.TimeStamps.SetTimeStamp(TimeStampRepository.TimeStampKeys.Filters_LastModified);
            }

            // Marks the new case as resolved now, so a later ResolveFilters run compares inventory
            // updates against this moment.
            EdaCase.TimeStamps.SetTimeStamp(TimeStampRepository.TimeStampKeys.Filters_LastResolved, DateTime.UtcNow);
        }

        public void DeleteAllDateRangeFilters()
        {
            var filterDefinitions = GetFilterDefinitions("DateRangeFilter");
            DeleteDateRangeFilters(filterDefinitions);
        }

        public void DeleteDateRangeFilter(FilterDefinition filterDefinition)
        {
            DeleteDateRangeFilters(new FilterDefinition[] { filterDefinition });
        }

        /// <summary>
        /// The sequence is enumerated twice (delete, then audit), so a lazily built sequence is
        /// evaluated twice. Unlike adding, deletion always queues a resolve job.
        /// </summary>
        public void DeleteDateRangeFilters(IEnumerable<FilterDefinition> filterDefinitions)
        {
            if (filterDefinitions.IsNullOrEmpty()) return;
            
            FiltersRepo.DeleteFilterDefinitions(filterDefinitions);
            foreach (var filterDefinition in filterDefinitions)
            {
                AuditRepo.QueueAudit(AuditAction.Delete, filterDefinition.FilterType, filterDefinition.Id, String.Empty, filterDefinition.Value);
            }
            AuditRepo.SaveAll();
            new TimeStampRepository(EdaCase).SetTimeStamp(TimeStampRepository.TimeStampKeys.Filters_LastModified);
            EdaCase.JobsModel.AddJob(Activities.ResolveFilters);
        }

        public ICollection<string> GetCustomFileHashes(int maxNumberToRetrieve = -1)
        {
            return FiltersRepo.GetCustomFileHashes(maxNumberToRetrieve);
        }

        /// <summary>
        /// A missing end date falls back to the latest inventory date. The result is moved to one
        /// minute before the next midnight, so the whole final day is included. For example, an end
        /// of 15:30 on some day becomes 23:59 of that same day.
        /// </summary>
        public DateTime GetDateRangeFilterAdjustedEndDate(FilterDefinition filterDefinition)
        {
            var endDate = filterDefinition.EndDate.HasValue
                ? filterDefinition.EndDate.Value
                : DateRangeFilter.GetInventoryMaximumDate(EdaCase);
            // Adding a day to DateTime.MaxValue.Date would throw ArgumentOutOfRangeException, so
            // that day is returned as midnight without widening.
            return endDate.Date == DateTime.MaxValue.Date
                ? DateTime.MaxValue.Date
                : endDate.Date.AddDays(1).AddMinutes(-1);
        }

        /// <summary>
        /// A missing start date falls back to the earliest inventory date. Either way the time is
        /// cut to midnight, so the whole first day is included.
        /// </summary>
        public DateTime GetDateRangeFilterAdjustedStartDate(FilterDefinition filterDefinition)
        {
            return filterDefinition.StartDate != null
                ? filterDefinition.StartDate.GetValueOrDefault().Date
                : DateRangeFilter.GetInventoryMinimumDate(EdaCase).Date;
        }

        public FilterDefinition GetFilterDefinition(int id)
        {
            return FiltersRepo.GetFilterDefinition(id);
        }

        public FilterDefinition GetFilterDefinition(string filterName)
        {
            return FiltersRepo.GetFilterDefinition(filterName);
        }

        public ICollection<FilterDefinition> GetFilterDefinitions(string filterName)
        {
            return FiltersRepo.GetFilterDefinitions(filterName);
        }

        /// <summary>
        /// Chooses the repository query by the definition's FilterType string; only sender domain,
        /// file type and language filters pass the definition itself on.
        /// </summary>
        public ICollection<int> GetFilteredItemIdsPaged(FilterDefinition filterDefinition, int page, int perPage)
        {
            switch (filterDefinition.FilterType)
            {
                case "SenderDomainFilter":
                    return FiltersRepo.GetPagedSenderDomainFilterItems(filterDefinition, page, perPage);

                case "FileTypeFilter":
                    return FiltersRepo.GetPagedFileTypeFilterItems(filterDefinition, page, perPage);

                case "LanguageFilter":
                    return FiltersRepo.GetPagedLanguageFilterItems(filterDefinition, page, perPage);

                // Date range filters are queried by their widened day bounds instead of the stored
                // dates.
                case "DateRangeFilter":
                    {
                        DateTime dateRangeFilterAdjustedStartDate = GetDateRangeFilterAdjustedStartDate(filterDefinition);
                        DateTime dateRangeFilterAdjustedEndDate = GetDateRangeFilterAdjustedEndDate(filterDefinition);
                        return FiltersRepo.GetPagedDateRangeFilterItems(dateRangeFilterAdjustedStartDate, dateRangeFilterAdjustedEndDate, page, perPage);
                    }

                case "NistFilter":
                    return FiltersRepo.GetPagedNistFilterItems(page, perPage);

                case "CustomFileHashFilter":
                    return FiltersRepo.GetPagedCustomFileHashFilterItems(page, perPage);

                case "DuplicatesFilter":
                    return FiltersRepo.GetPagedDuplicatesFilterItems(page, perPage);

                // An unknown or null filter type gives an empty list rather than an error.
                default:
                    return new List<int>();
            }
        }

        /// <summary>
        /// Asks for page 1 with the definition's RemainingCount as the page size, so all remaining
        /// items come back in one page. The count is whatever was last stored by a resolve run.
        /// </summary>
        public ICollection<InventoryItem> GetItemsRemaining(FilterDefinition filterDefinition)
        {
            switch (filterDefinition.FilterType)
            {
                case "SenderDomainFilter":
                    return EdaCase.InventoryItemModel.GetPagedFilterableInventoryItemsByEmailDomain(1, filterDefinition.RemainingCount, filterDefinition.Value);

                case "FileTypeFilter":
                    return EdaCase.InventoryItemModel.GetPagedFilterableInventoryItemsByFileType(1, filterDefinition.RemainingCount, filterDefinition.ValueID);

                case "LanguageFilter":
                    return EdaCase.InventoryItemModel.GetPagedFilterableInventoryItemsByLanguageId(1, filterDefinition.RemainingCount, filterDefinition.ValueID);

                case "DateRangeFilter":
                    DateTime dateRangeFilterAdjustedStartDate = GetDateRangeFilterAdjustedStartDate(filterDefinition);
                    DateTime dateRangeFilterAdjustedEndDate = GetDateRangeFilterAdjustedEndDate(filterDefinition);
                    return EdaCase.InventoryItemModel.GetPagedFilterableInventoryItemsByDateFilter(1, filterDefinition.RemainingCount, dateRangeFilterAdjustedStartDate, dateRangeFilterAdjustedEndDate);

                case "NistFilter":
                    return EdaCase.InventoryItemModel.GetPagedFilterableInventoryItemsByIsNist(1, filterDefinition.RemainingCount);

                case "CustomFileHashFilter":
                    return EdaCase.InventoryItemModel.GetPagedFilterableInventoryItemsByCustomFileHash(1, filterDefinition.RemainingCount);

                case "DuplicatesFilter":
                    return EdaCase.InventoryItemModel.GetPagedFilterableInventoryItemsByIsDuplicate(1, filterDefinition.RemainingCount); 

                default:
                    return new List<InventoryItem>();
            }
        }

        /// <summary>
        /// Builds a temporary definition only to reuse the date widening and the inventory min/max
        /// fallbacks for null bounds.
        /// </summary>
        public ICollection<int> GetSearchableItems(DateTime? startDate, DateTime? endDate)
        {
            var filterDefinition = new FilterDefinition() { StartDate = startDate, EndDate = endDate };
            DateTime dateRangeFilterAdjustedStartDate = GetDateRangeFilterAdjustedStartDate(filterDefinition);
            DateTime dateRangeFilterAdjustedEndDate = GetDateRangeFilterAdjustedEndDate(filterDefinition);
            return EdaCase.InventoryItemModel.GetDateFilteredSearchableItemIds(dateRangeFilterAdjustedStartDate, dateRangeFilterAdjustedEndDate);
        }

        public ICollection<FilterDefinition> GetTopFilterDefinitionsByFamilyCount(int numberOfFiltersToGet)
        {
            return FiltersRepo.GetTopFilterDefinitionsByFamilyCount(numberOfFiltersToGet);
        }

        public ICollection<FilterDefinition> GetTopFilterDefinitionsBySize(int numberOfFiltersToGet)
        {
            return FiltersRepo.GetTopFilterDefinitionsBySize(numberOfFiltersToGet);
        }

        public bool IsFilterExcludingItems(string filterName, bool includeItemsValue)
        {
            return FiltersRepo.IsFilterExcludingItems(filterName, includeItemsValue);
        }

        /// <summary>
        /// Fixed order: optionally sync file type settings, flag filtered items, update
        /// per-definition statistics, update per-filter statistics, store overall statistics, then
        /// record the resolve time and sync source counters. Each step depends on the flags set by
        /// the step before.
        /// </summary>
        public void ResolveFilters(int procSessId = 0)
        {
            var resolveFiltersSw = Stopwatch.StartNew();
            var hadErrors = false;
            try
            {
                Log.Info($"Beginning {nameof(ResolveFilters)} ...");
                var sw = Stopwatch.StartNew();
                // Captured before any work starts, so inventory updates made while this runs carry
                // a later time stamp than the stored resolve time and trigger another file type
                // sync next time.
                var newResolveTime = DateTime.UtcNow;
                var lastResolveTime = EdaCase.TimeStamps.GetTimeStamp(TimeStampRepository.TimeStampKeys.Filters_LastResolved);
                var lastUpdateTime = EdaCase.TimeStamps.GetTimeStamp(TimeStampRepository.TimeStampKeys.HACK_Inventory_LastUpdated);

                var containerFileTypes = string.Join(",", IXVARO.Eda.Util.Dps.ContainerFileTypes);
                // For turbo import cases the file type settings are pulled from the file type
                // management database only when the inventory changed since the last resolve.
                if (lastResolveTime <= lastUpdateTime && EdaCase.Properties.IsTurboImportProcessing)
                {
                    UpdateFileTypeFiltersFromFTM();
                }

                var filters = Filters.AllFilters;

                // Only enabled filters that currently exclude items contribute to the filtered
                // flag; procSessId is passed through to the repository with the ignored container
                // file types.
                var includeFilteredFilterNames = filters.Where(x => x.IsEnabled && x.IsExcludingItems).Select(x => x.FilterName);
                FiltersRepo.SetItemsIsFiltered(includeFilteredFilterNames, Filters.IgnoredContainerFileTypes, procSessId);

                LogResolveFiltersInfo(nameof(FiltersRepo.SetItemsIsFiltered), sw);
                // Definition statistics are refreshed only for enabled filters, while filter level
                // statistics below are refreshed for every filter.
                foreach (var filter in filters.Where(x => x.IsEnabled))
                {
                    UpdateFilterDefinitionStatistics(filter.FilterName);
                    LogResolveFiltersInfo($"{nameof(UpdateFilterDefinitionStatistics)}: " + filter.DisplayName, sw);
                }

                foreach (var filter in filters)
                {
                    UpdateFilterStatistics(filter.FilterName);
                    LogResolveFiltersInfo($"{nameof(UpdateFilterStatistics)}: " + filter.DisplayName, sw);
                }

                FiltersRepo.SetFiltersStatistics(Filters.IgnoredContainerFileTypes);
                LogResolveFiltersInfo($"{nameof(FiltersRepo.SetFiltersStatistics)}", sw);

                EdaCase.TimeStamps.SetTimeStamp(TimeStampRepository.TimeStampKeys.Filters_LastResolved, newResolveTime);
                EdaCase.SourceModel.SynchronizeFilterCounters();
                LogResolveFiltersInfo($"{nameof(EdaCase.SourceModel.SynchronizeFilterCounters)}", sw);
                // Moves the session's items from procSessId to -1 after a successful run; on an
                // exception this step is skipped.
                UpdateProcessingSessionId(procSessId, -1);
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown, so callers still see the failure; the resolve
                // time stamp is not updated in that case.
                hadErrors = true;
                Log.Error(ex.ToLogMessage());
                throw;
            }
            finally
            {
                // Runs on success and failure, logging total elapsed time with the current memory
                // figure.
                LogResolveFiltersInfo($"Total ResolveFilters", resolveFiltersSw);
                Log.Info($"... Completed {nameof(ResolveFilters)} {(hadErrors ? " with errors" : "")}");
            }
        }

        /// <summary>
        /// Set 'IncludeItems' to True (Include Items) for the specified filter
        /// Queues a 'ResolveFilters' job
        /// </summary>
        /// <param name="filterDefinition">The filter to set 'IncludeItems' true</param>
        public void SetIncludeItems(FilterDefinition filterDefinition)
        {
            SetIncludeItems(new FilterDefinition[] { filterDefinition });
        }

        /// <summary>
        /// Set 'IncludeItems' to True (Include Items) for the specified filter(s)
        /// Queues a 'ResolveFilters' job
        /// </summary>
        /// <param name="filterDefinitions">The filters to set 'IncludeItems' true</param>
        public void SetIncludeItems(IEnumerable<FilterDefinition> filterDefinitions)
        {
            // Any() throws on a null sequence; an empty one changes nothing and queues nothing.
            // The include values already set on the definitions are what get stored.
            if (!filterDefinitions.Any()) return;

            UpdateIncludeItemsValue(filterDefinitions);
            // Turbo import cases skip queuing a resolve job here, but the modified time stamp is
            // still set.
            if (!EdaCase.Properties.IsTurboImportProcessing)
            {
                EdaCase.JobsModel.AddJob(Activities.ResolveFilters);
            }

            EdaCase.TimeStamps.SetTimeStamp(TimeStampRepository.TimeStampKeys.Filters_LastModified);
        }

        public void UpdateDateRangeFilterDefinition(FilterDefinition filterDefinition)
        {
            // A date range with neither bound set is ignored: nothing is saved, audited or queued.
            if (filterDefinition.StartDate == null && filterDefinition.EndDate == null) return;

            FiltersRepo.UpdateDateRangeFilterDefinition(filterDefinition);
            UpdateFilterDefinitionStatistics("DateRangeFilter");
            AuditRepo.AddAudit(AuditAction.Update, filterDefinition.FilterType, filterDefinition.Id, string.Empty, value: filterDefinition.Value);
            new TimeStampRepository(EdaCase).SetTimeStamp(TimeStampRepository.TimeStampKeys.Filters_LastModified);
            EdaCase.JobsModel.AddJob(Activities.ResolveFilters);
        }

        /// <summary>
        /// Overwrites the include flag of file type definitions with the setting from the file type
        /// management database. It does nothing unless that database is configured and file type
        /// filtering is enabled for the case.
        /// </summary>
        public void UpdateFileTypeFiltersFromFTM()
        {
            EdaSharedProperties sharedProps = EdaCase.EdaEnvironment.SharedProperties;
            if (!sharedProps.IsSqlFileTypeManagementConfigured() || !EdaCase.Properties.FileTypeFilteringEnabled)
            {
                return;
            }

            var fileTypeManagementDatabase = sharedProps.IxvaroFileTypeDatabaseRaw;
            var ftmMgr = new IxvaroInterop.IxvaroIntegration().FileTypeManagement.Open(fileTypeManagementDatabase);
            // A database that cannot be opened throws instead of leaving the file type filters
            // unchanged.
            if (!ftmMgr.IsWorking)
            {
                throw new FileTypeManagerException($"Error getting IXVARO File Type Manager from {fileTypeManagementDatabase}. Reason: {ftmMgr.Error}");
            }

            var filterDefinitionsToSetIncludeItems = new List<FilterDefinition>();
            foreach (FilterDefinition filterDefinition in GetFilterDefinitions("FileTypeFilter"))
            {
                // Unknown and extended file types have no entry in that database, so their
                // definitions keep their current setting.
                if (filterDefinition.ValueID == WellKnownFileType.Unknown || WellKnownFileType.IsExtendedFileType(filterDefinition.ValueID))
                {
                    continue;
                }
                FileType ixvaroFileType = ftmMgr.GetFileTypeForId(filterDefinition.ValueID);
                if (ixvaroFileType == null)
                {
                    // Thrown before anything is saved, because all updates are collected first and
                    // written once at the end.
                    throw new FileTypeManagerException($"IXVARO File Type Manager is missing type id: {filterDefinition.ValueID}, description: {filterDefinition.Value}. File Type Manager needs to be updated with the latest file type data.");
                }

                // Exclude wins over Include if both are set; when neither is set, the case's
                // IncludeUnspecifiedFileTypes decides.
                if (ixvaroFileType.Exclude)
                {
                    filterDefinition.IncludeItems = false;
                }
                else if (ixvaroFileType.Include)
                {
                    filterDefinition.IncludeItems = true;
                }
                else
                {
                    filterDefinition.IncludeItems = EdaCase.Properties.IncludeUnspecifiedFileTypes;
                }

                filterDefinitionsToSetIncludeItems.Add(filterDefinition);
            }

            // Every collected definition is written even if its value did not change, and without
            // audit entries.
            UpdateIncludeItemsValue(filterDefinitionsToSetIncludeItems, auditChanges: false);
        }

        public void UpdateFilterDefinitionStatistics(string filterName)
        {
            FiltersRepo.UpdateFilterDefinitionStatistics(filterName);
        }

        /// <summary>
        /// Saves all include values first, then, unless auditChanges is false, queues one audit per
        /// definition and writes them together.
        /// </summary>
        public void UpdateIncludeItemsValue(IEnumerable<FilterDefinition> filterDefsToUpdate, bool auditChanges = true)
        {
            FiltersRepo.UpdateIncludeItemsValue(filterDefsToUpdate);
            if (auditChanges)
            {
                foreach (var filterDefinition in filterDefsToUpdate)
                {
                    AuditRepo.QueueAudit(AuditAction.UpdateIncludeItemsValue, filterDefinition.FilterType, filterDefinition.Id, filterDefinition.Value, filterDefinition.IncludeItems.ToString());
                }
                AuditRepo.SaveAll();
            }

        }

        /// <summary>
        /// Logs a marker padded to 23 characters, the elapsed time and private memory in whole
        /// megabytes, then restarts the stopwatch so each call times only the step since the
        /// previous call.
        /// </summary>
        private static void LogResolveFiltersInfo(string marker, Stopwatch elapsed)
        {
            long memory = Process.GetCurrentProcess().PrivateMemorySize64;
            // Integer division into megabytes: for example 524,288,000 bytes / 1,048,576 gives
            // 500.
            if (memory > 0) memory /= 1024 * 1024;
            Log.Info("{0}{1}{2}", marker.PadRight(23), elapsed?.Elapsed.ToString().PadLeft(10) ?? "".PadLeft(10), memory.ToString().PadLeft(10));
            // Restarting here is what makes the times logged inside ResolveFilters per step rather
            // than cumulative; the separate total stopwatch is never passed in before the end.
            elapsed?.Restart();
        }

        private void UpdateFilterStatistics(string filterName)
        {
            FiltersRepo.UpdateFilterStatistics(filterName);
        }

        public IEnumerable<int> GetFilterSessionItems(int procSessId)
        {
            return FiltersRepo.GetFilterSessionItems(procSessId);
        }

        public void UpdateProcessingSessionId(int oldProcSessId, int newProcSessId)
        {
            FiltersRepo.UpdateProcessingSessionId(oldProcSessId, newProcSessId);
        }
    }
}
