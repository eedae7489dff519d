/*
 * Merges three sources of errors for one case into one view: processing exceptions, critical
 * exceptions and data-population errors. Processing and critical exceptions come from an
 * ExceptionManager, and data-population errors come from the active export of an ExportManager.
 * Public methods switch on the filter's UnifiedExceptionType, use Processing when the filter or
 * its type is null, and forward the call to the matching source. The Processing branch removes
 * critical exception types so they are reported under Critical. The Critical branch uses private
 * helpers that query the exception manager with a critical-type filter and add the export's errors
 * only while the active export has an Exception set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EdaIntegrationContract.Exceptions;
using EdaIntegrationContract.Exports;
using VELMELIA.GenUtils.Extensions;
using IXVARO.Eda.Models;
using Ixvaro.EdaIntegration.Exports;
using ExceptionType = EdaIntegrationContract.Exceptions.ExceptionType;

namespace Ixvaro.EdaIntegration.Exceptions
{
    /// <summary>
    /// The Unified Exception Manager will manage all exceptions that are happening for a stored Eda Case both critical and non-critical and during the export.
    /// </summary>
    public class UnifiedExceptionManager
    {
        #region Private Fields

        /// <summary>
        /// Only used to build the ExportManager in the constructor.
        /// </summary>
        private readonly ApiEnvironment ApiEnvironment;

        /// <summary>
        /// Source of processing and processing-critical exceptions for the case.
        /// </summary>
        private readonly ExceptionManager _exceptionManager;
        /// <summary>
        /// Source of the active export, whose Errors collection supplies data-population errors;
        /// ActiveExport can be null, which the methods using ?. treat as having no errors.
        /// </summary>
        private readonly ExportManager _exportManager;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Both managers are created once from the same case, so counts, pages and checksums from
        /// the two sources describe one case and are shared by every call.
        /// </summary>
        internal UnifiedExceptionManager(ApiEnvironment apiEnvironment, IEdaCase edaCase)
        {
            ApiEnvironment = apiEnvironment;

            _exceptionManager = new ExceptionManager(edaCase);
            _exportManager = new ExportManager(ApiEnvironment, edaCase);
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Returns UnifiedExceptionCategoryData descriptors of all non-empty exception categories.
        /// </summary>
        public IEnumerable<UnifiedExceptionCategoryData> ActiveCategories(IExceptionFilter filter, bool excludeItems = false)
        {
            // Categories are added in a fixed order (Critical, then Processing, then
            // DataPopulation), and each one only when its count is above zero.
            var categoriesList = new List<UnifiedExceptionCategoryData>();


            // Critical types are removed so the Processing total does not double-count what the
            // Critical category reports. The query is deferred and is re-run by Any, Sum and
            // Select below.
            var processingExceptionCounts = _exceptionManager
                .CountsByType(filter, excludeItems)
                .Where(kvp => !UnifiedException.CriticalExceptionTypes.Contains(kvp.Key));

            // Uses the caller's custodian and file-type criteria, but the types are always
            // replaced by the critical ones.
            var criticalExceptionCount = GetCriticalErrorCount(filter, excludeItems);

            // Counts as zero when no export is active.
            var dataPopulationExceptionCount = _exportManager.ActiveExport?.Errors.Count(filter, excludeItems) ?? 0;

            if (criticalExceptionCount > 0)
            {
                categoriesList.Add(new UnifiedExceptionCategoryData
                {
                    Count = criticalExceptionCount,
                    Type = UnifiedExceptionType.Critical
                });
            }

            if (processingExceptionCounts.Any())
            {
                // The parent count is the sum of the per-type counts; for example, subtypes with 4
                // and 2 exceptions give a Processing entry of 6 with two children.
                var processing = new UnifiedExceptionCategoryData
                {
                    Count = processingExceptionCounts.Sum(kvp => kvp.Value),
                    Type = UnifiedExceptionType.Processing
                };

                processing.Children.AddRange(processingExceptionCounts.Select(kvp => new UnifiedExceptionCategoryData
                {
                    Count = kvp.Value,
                    Type = UnifiedExceptionType.Processing,
                    ProcessingSubType = kvp.Key
                }));

                categoriesList.Add(processing);
            }

            if (dataPopulationExceptionCount > 0)
            {
                categoriesList.Add(new UnifiedExceptionCategoryData
                {
                    Count = dataPopulationExceptionCount,
                    Type = UnifiedExceptionType.DataPopulation
                });
            }

            return categoriesList;
        }

        /// <summary>
        /// Processing and DataPopulation return deferred queries and Critical returns Id-ordered
        /// results; any other type yields null rather than an empty sequence.
        /// </summary>
        public IEnumerable<UnifiedException> All(UnifiedExceptionFilter filter, bool excludeItems = false)
        {
            switch (filter?.UnifiedExceptionType ?? UnifiedExceptionType.Processing)
            {
                case UnifiedExceptionType.Processing:
                    return _exceptionManager.All(filter?.ExceptionFilter, excludeItems)
                        .Where(ex => !UnifiedException.CriticalExceptionTypes.Contains(ex.Type))
                        .Select(UnifiedException.FromExceptionItem);
                case UnifiedExceptionType.Critical:
                    // Only custodian and file-type criteria from the filter reach the critical
                    // query.
                    return GetAllCriticalErrors(filter?.ExceptionFilter, excludeItems);
                case UnifiedExceptionType.DataPopulation:
                    // The data-population branch dereferences ActiveExport directly, so it expects
                    // an export to be active.
                    return _exportManager.ActiveExport.Errors.All(filter?.ExceptionFilter, excludeItems).Select(UnifiedException.FromExportError);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The filter counts exceptions even on excluded documents, so an excluded item still
        /// counts as critical here.
        /// </summary>
        public bool AnyCriticalErrors(bool excludeItems = false)
        {
            var filter = new ExceptionFilter
            {
                Types = UnifiedException.CriticalExceptionTypes,
                IncludeExceptionsForExcludedDocuments = true
            };            

            // Processing-critical exceptions answer first; the export is queried only when none
            // are found.
            if (_exceptionManager.Any(filter, excludeItems))
                return true;

            // Export errors are consulted only while the active export has an Exception set, the
            // same condition the critical helpers use.
            return _exportManager.ActiveExport?.Exception != null && _exportManager.ActiveExport.Errors.Any(filter, excludeItems);
        }

        public bool AnyExcludedItems()
        {
            // A missing export or errors collection counts as having no excluded items.
            return _exceptionManager.AnyExcludedItems() || ( _exportManager.ActiveExport?.Errors?.AnyExcludedItems() ?? false );
        }

        /// <summary>
        /// Processing, ProcessingCritical and Critical ids all resolve through the exception
        /// manager. DataPopulation ids look up an export error, while DataPopulationCritical ids
        /// look up an export itself; any other type returns null.
        /// </summary>
        public UnifiedException ById(int id, UnifiedExceptionType unifiedExceptionType)
        {
            switch (unifiedExceptionType)
            {
                case UnifiedExceptionType.Processing:
                case UnifiedExceptionType.ProcessingCritical:
                case UnifiedExceptionType.Critical:
                    return UnifiedException.FromExceptionItem(_exceptionManager.ById(id));
                case UnifiedExceptionType.DataPopulation:
                    return UnifiedException.FromExportError(_exportManager.ActiveExport.Errors.ById(id));
                case UnifiedExceptionType.DataPopulationCritical:
                    return UnifiedException.FromExport(_exportManager.ById(id));
                default:
                    return null;
            }
        }

        /// <summary>
        /// Item1 is the critical checksum, Item2 the processing checksum and Item3 the
        /// data-population checksum. Item3 is -1 when no export is active, so that case differs
        /// from a real zero. Comparing tuples between calls shows whether any source moved.
        /// </summary>
        public Tuple<long, long, long> Checksum(bool excludeItems = false)
        {
            var dataPopulationChecksum = _exportManager.ActiveExport?.Errors.Checksum(excludeItems) ?? -1;
            return new Tuple<long, long, long>(GetCriticalErrorsChecksum(excludeItems), _exceptionManager.Checksum(excludeItems), dataPopulationChecksum);
        }

        /// <summary>
        /// Types other than the three handled here count as zero.
        /// </summary>
        public int Count(UnifiedExceptionFilter filter, bool excludeItems = false)
        {
            switch (filter?.UnifiedExceptionType ?? UnifiedExceptionType.Processing)
            {
                case UnifiedExceptionType.Processing:
                    return GetProcessingExceptionCount(filter, excludeItems);
                case UnifiedExceptionType.Critical:
                    return GetCriticalErrorCount(filter?.ExceptionFilter, excludeItems);
                case UnifiedExceptionType.DataPopulation:
                    return GetDataPopulationExceptionCount(filter, excludeItems);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Other types do nothing. Critical errors are dismissed by excluding their documents.
        /// </summary>
        public void DismissErrors(UnifiedExceptionFilter filter)
        {
            switch (filter?.UnifiedExceptionType ?? UnifiedExceptionType.Processing)
            {
                case UnifiedExceptionType.Processing:
                    _exceptionManager.DismissErrors(filter?.ExceptionFilter);
                    break;
                case UnifiedExceptionType.Critical:
                    DismissCriticalErrors(filter?.ExceptionFilter);
                    break;
                case UnifiedExceptionType.DataPopulation:
                    _exportManager.ActiveExport.Errors.DismissErrors(filter?.ExceptionFilter);
                    break;
            }
        }

        /// <summary>
        /// Values with Id 0 are dropped from every source. When both sources have values, they are
        /// merged through ExceptionFilterValueEqualityComparer so a value found in both appears
        /// once. When neither source has values, an empty list is returned.
        /// </summary>
        public IEnumerable<IExceptionFilterValue> FilterValues(ExceptionFilterType filterType, bool excludeItems = false)
        {
            var processingValues = _exceptionManager.FilterValues(filterType, excludeItems).AsEnumerable();
            var dataPopulationValues = _exportManager.ActiveExport?.Errors.FilterValues(filterType, excludeItems).AsEnumerable();
            var processingAvailable = !processingValues.IsNullOrEmpty();
            var dataPopulationAvailable = !dataPopulationValues.IsNullOrEmpty();
            if (processingAvailable && dataPopulationAvailable)
            {
                return (processingValues.Where(val => val.Id != 0)
                        .Union(dataPopulationValues.Where(val => val.Id != 0), new ExceptionFilterValueEqualityComparer()))
                        .Distinct(new ExceptionFilterValueEqualityComparer());
            }

            if (processingAvailable)
                return processingValues.Where(val => val.Id != 0);

            if (dataPopulationAvailable)
                return dataPopulationValues.Where(val => val.Id != 0);

            return new List<ExceptionFilterValue>();
        }

        /// <summary>
        /// lastItemId works as a cursor: the caller passes the Id of the last item of the previous
        /// page to get the items after it.
        /// </summary>
        public IEnumerable<UnifiedException> NextPage(int lastItemId, int pageSize, UnifiedExceptionFilter filter, bool excludeItems = false)
        {
            switch (filter?.UnifiedExceptionType ?? UnifiedExceptionType.Processing)
            {
                case UnifiedExceptionType.Processing:
                    return _exceptionManager.NextPage(lastItemId, pageSize, filter?.ExceptionFilter, excludeItems)
                        .Where(ex => !UnifiedException.CriticalExceptionTypes.Contains(ex.Type))
                        .Select(UnifiedException.FromExceptionItem);
                case UnifiedExceptionType.Critical:
                    return GetCriticalErrorsBatch(lastItemId, pageSize, filter?.ExceptionFilter, excludeItems);
                case UnifiedExceptionType.DataPopulation:
                    return _exportManager.ActiveExport.Errors.NextPage(lastItemId, pageSize, filter?.ExceptionFilter, excludeItems)
                        .Select(UnifiedException.FromExportError);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Skip items are converted into each source's own item type (ExceptionItem or ExportError)
        /// before being passed on; a null itemsToSkip is passed through as null.
        /// </summary>
        public void ReprocessAll(UnifiedExceptionFilter unifiedExceptionFilter, IEnumerable<UnifiedException> itemsToSkip = null, bool excludeItems = false)
        {
            switch (unifiedExceptionFilter?.UnifiedExceptionType ?? UnifiedExceptionType.Processing)
            {
                case UnifiedExceptionType.Processing:
                    _exceptionManager.ReProcessAll(unifiedExceptionFilter?.ExceptionFilter, itemsToSkip?.Select(ex => new ExceptionItem(ex)), excludeItems);
                    break;
                case UnifiedExceptionType.Critical:
                    ReprocessAllCriticalErrors(itemsToSkip, excludeItems);
                    break;
                case UnifiedExceptionType.DataPopulation:
                    _exportManager.ActiveExport?.Errors?.ReTryAll(unifiedExceptionFilter?.ExceptionFilter, itemsToSkip?.Select(ex => new ExportError(ex)), excludeItems);
                    break;
            }
        }

        public void ReprocessSelected(UnifiedExceptionFilter unifiedExceptionFilter, IEnumerable<UnifiedException> itemsToReprocess)
        {
            switch (unifiedExceptionFilter?.UnifiedExceptionType ?? UnifiedExceptionType.Processing)
            {
                case UnifiedExceptionType.Processing:
                    _exceptionManager.ReProcess(itemsToReprocess?.Select(ex => new ExceptionItem(ex)));
                    break;
                case UnifiedExceptionType.Critical:
                    ReprocessSelectedCriticalErrors(itemsToReprocess);
                    break;
                case UnifiedExceptionType.DataPopulation:
                    _exportManager.ActiveExport?.Errors?.ReTry(itemsToReprocess?.Select(ex => new ExportError(ex)));
                    break;
            }
        }

        public void SaveAllToCsv(string filename, UnifiedExceptionFilter unifiedExceptionFilter, IEnumerable<UnifiedException> itemsToSkip = null,
            bool excludeItems = false)
        {
            switch (unifiedExceptionFilter?.UnifiedExceptionType ?? UnifiedExceptionType.Processing)
            {
                case UnifiedExceptionType.Processing:
                    // The exception manager takes the skipped ids before the filter, while the
                    // export errors below take the filter first.
                    _exceptionManager.SaveAllToCsv(filename, itemsToSkip?.Select(ex => ex.Id), unifiedExceptionFilter?.ExceptionFilter, excludeItems);
                    break;
                case UnifiedExceptionType.Critical:
                    SaveAllCriticalToCsv(filename, itemsToSkip, excludeItems);
                    break;
                case UnifiedExceptionType.DataPopulation:
                    _exportManager.ActiveExport.Errors.SaveAllToCsv(filename, unifiedExceptionFilter?.ExceptionFilter, itemsToSkip?.Select(ex => ex.Id), excludeItems);
                    break;
            }
        }

        /// <summary>
        /// Processing exceptions are written first and overwrite the file. Export errors are then
        /// appended only if something was already written; otherwise they start the file. If
        /// neither source has excluded items, the file is not touched.
        /// </summary>
        public void SaveExcludedToCsv(string filename)
        {
            var processingExceptionsSaved = _exceptionManager.AnyExcludedItems();

            if (processingExceptionsSaved)
            {
                _exceptionManager.SaveExcludedToCsv(filename, append: false);
            }

            if (_exportManager.ActiveExport?.Errors?.AnyExcludedItems() ?? false)
            {
                // The second argument is the append flag, so this write appends exactly when the
                // processing write happened.
                _exportManager.ActiveExport.Errors.SaveExcludedToCsv(filename, processingExceptionsSaved);
            }
        }

        /// <summary>
        /// Selected items reach both sources by Id only.
        /// </summary>
        public void SaveSelectedToCsv(string filename, UnifiedExceptionFilter unifiedExceptionFilter, IEnumerable<UnifiedException> itemsToSave)
        {
            switch (unifiedExceptionFilter?.UnifiedExceptionType ?? UnifiedExceptionType.Processing)
            {
                case UnifiedExceptionType.Processing:
                    _exceptionManager.SaveSelectedToCsv(filename, itemsToSave?.Select(ex => ex.Id));
                    break;
                case UnifiedExceptionType.Critical:
                    SaveSelectedCriticalToCsv(filename, itemsToSave);
                    break;
                case UnifiedExceptionType.DataPopulation:
                    _exportManager.ActiveExport.Errors.SaveSelectedToCsv(filename, itemsToSave?.Select(ex => ex.Id));
                    break;
            }
        }

        #endregion Public Methods

        #region Private Methods      

        /// <summary>
        /// Dismissing means excluding the documents behind the critical exceptions. Only custodian
        /// and file-type criteria come from the caller; the types are fixed to the critical ones,
        /// and exceptions on already-excluded documents are included.
        /// </summary>
        private void DismissCriticalErrors(IExceptionFilter filter = null)
        {
            var exceptionFilter = new ExceptionFilter
            {
                Types = UnifiedException.CriticalExceptionTypes,
                CustodianIds = filter?.CustodianIds,
                FileTypeIds = filter?.FileTypeIds,
                IncludeExceptionsForExcludedDocuments = true
            };

            // process exceptions critical
            var processingCriticalExceptions = _exceptionManager.All(exceptionFilter);

            // exclude items
            if (processingCriticalExceptions.Any())
            {
                // A null DocumentId is passed as 0 because of GetValueOrDefault.
                _exceptionManager.ExcludeItems(processingCriticalExceptions.Select(e => e.DocumentId.GetValueOrDefault()));
            }

            // data population critical errors
            if (_exportManager.ActiveExport?.Exception == null)
                return;

            // Expands the active export's failure into per-document critical entries, and the
            // documents of those entries are then excluded from the export's errors.
            var exportCriticals = UnifiedException.FromExportExpanded(_exportManager.ActiveExport);

            // exclude items
            _exportManager.ActiveExport.Errors.ExcludeItems(exportCriticals.Select(e => e.DocumentId.GetValueOrDefault()));
        }

        /// <summary>
        /// Pages over the full Id-sorted critical list; for example, lastItemId 7 and pageSize 2
        /// over ids 5, 7, 9 and 12 return 9 and 12.
        /// </summary>
        private IEnumerable<UnifiedException> GetCriticalErrors(int lastItemId, int pageSize, IExceptionFilter filter = null, bool excludeItems = false)
        {
            return GetAllCriticalErrors(filter, excludeItems).Where(exp => exp.Id > lastItemId).Take(pageSize);
        }

        /// <summary>
        /// Collects the processing-critical exceptions and, while the export has an Exception set,
        /// the export's expanded critical entries. It then sorts the combined list by Id so both
        /// sources interleave in one order.
        /// </summary>
        private IEnumerable<UnifiedException> GetAllCriticalErrors(IExceptionFilter filter = null, bool excludeItems = false)
        {
            var exceptionsList = new List<UnifiedException>();

            var exceptionFilter = new ExceptionFilter
            {
                Types = UnifiedException.CriticalExceptionTypes,
                CustodianIds = filter?.CustodianIds,
                FileTypeIds = filter?.FileTypeIds,
                IncludeExceptionsForExcludedDocuments = true
            };

            // process exceptions critical
            exceptionsList.AddRange(_exceptionManager.All(exceptionFilter, excludeItems).Select(UnifiedException.FromExceptionItem));

            // data population critical errors
            if (_exportManager.ActiveExport?.Exception != null)
            {
                // The expanded export entries receive excludeItems but not the caller's custodian
                // or file-type criteria.
                exceptionsList.AddRange(UnifiedException.FromExportExpanded(_exportManager.ActiveExport, excludeItems));
            }
            
            return exceptionsList.OrderBy(uexp => uexp.Id);
        }

        /// <summary>
        /// Export errors are counted with the same critical-type filter and are added only while
        /// the export has an Exception set; for example, 3 processing-critical exceptions plus 2
        /// matching export errors give 5.
        /// </summary>
        private int GetCriticalErrorCount(IExceptionFilter filter = null, bool excludeItems = false)
        {
            var exceptionFilter = new ExceptionFilter
            {
                Types = UnifiedException.CriticalExceptionTypes,
                CustodianIds = filter?.CustodianIds,
                FileTypeIds = filter?.FileTypeIds,
                IncludeExceptionsForExcludedDocuments = true
            };

            // process exceptions critical
            var criticalCond = _exceptionManager.Count(exceptionFilter, excludeItems);

            if (_exportManager.ActiveExport?.Exception != null)
            {
                // data population critical errors
                criticalCond += _exportManager.ActiveExport?.Errors.Count(exceptionFilter, excludeItems) ?? 0;
            }

            return criticalCond;
        }

        /// <summary>
        /// Both sources are asked for items after lastItemId, then the merged list is sorted by Id
        /// and cut to pageSize so the page stays ordered across sources. With pageSize 2,
        /// processing ids 5 and 9 and export ids 7 and 12, the merged list 5, 7, 9, 12 yields 5 and
        /// 7, and the next call passes 7.
        /// </summary>
        private IEnumerable<UnifiedException> GetCriticalErrorsBatch(int lastItemId, int pageSize, IExceptionFilter filter = null, bool excludeItems = false)
        {
            var exceptionsList = new List<UnifiedException>();

            var exceptionFilter = new ExceptionFilter
            {
                Types = UnifiedException.CriticalExceptionTypes,
                CustodianIds = filter?.CustodianIds,
                FileTypeIds = filter?.FileTypeIds,
                IncludeExceptionsForExcludedDocuments = true
            };

            // process exceptions critical
            exceptionsList.AddRange(_exceptionManager.NextPage(lastItemId, pageSize, exceptionFilter, excludeItems)
                .Select(UnifiedException.FromExceptionItem));

            // data population critical errors
            if (_exportManager.ActiveExport?.Exception != null)
            {
                exceptionsList.AddRange(UnifiedException.FromExportExpanded(lastItemId, pageSize, _exportManager.ActiveExport, excludeItems));
            }

            return exceptionsList.OrderBy(uexp => uexp.Id).Take(pageSize);
        }

        /// <summary>
        /// The result is the critical count plus the highest critical Id across both sources, so it
        /// moves when either the count or the latest Id moves. For example, 3 items with a highest
        /// Id of 40 give 43. With no critical errors it returns 0 without further queries.
        /// </summary>
        private long GetCriticalErrorsChecksum(bool excludeItems)
        {
            var count = GetCriticalErrorCount(excludeItems: excludeItems);

            if (count == 0)
                return 0;

            // No custodian or file-type criteria are set, so the whole case is covered, matching
            // the unfiltered count above.
            var exceptionFilter = new ExceptionFilter
            {
                Types = UnifiedException.CriticalExceptionTypes,
                IncludeExceptionsForExcludedDocuments = true
            };

            // process exceptions critical
            var lastExceptionId = _exceptionManager.LastExceptionId(exceptionFilter, excludeItems);

            // data population critical errors
            if (_exportManager.ActiveExport?.Exception != null)
                lastExceptionId = Math.Max(lastExceptionId, _exportManager.ActiveExport?.Errors.LastExportErrorId(excludeItems) ?? 0);

            return count + lastExceptionId;
        }

        /// <summary>
        /// Returns zero when no export is active.
        /// </summary>
        private int GetDataPopulationExceptionCount(UnifiedExceptionFilter unifiedExceptionFilter, bool excludeItems = false)
        {
            return _exportManager.ActiveExport?.Errors.Count(unifiedExceptionFilter?.ExceptionFilter, excludeItems) ?? 0;
        }

        /// <summary>
        /// With no types requested, the total includes critical types, so the critical subset
        /// counted under the same criteria is subtracted; for example, 10 in total with 3 critical
        /// gives 7. When types are given, the count is returned unchanged.
        /// </summary>
        private int GetProcessingExceptionCount(UnifiedExceptionFilter unifiedExceptionFilter, bool excludeItems = false)
        {
            if (unifiedExceptionFilter?.ExceptionFilter?.Types == null || !unifiedExceptionFilter.ExceptionFilter.Types.Any())
            {
                var processingCriticalFilter = new ExceptionFilter
                {
                    CustodianIds = unifiedExceptionFilter?.ExceptionFilter?.CustodianIds,
                    FileTypeIds = unifiedExceptionFilter?.ExceptionFilter?.FileTypeIds,
                    ImportSetIds = unifiedExceptionFilter?.ExceptionFilter?.ImportSetIds,
                    SourceIds = unifiedExceptionFilter?.ExceptionFilter?.SourceIds,
                    Types = UnifiedException.CriticalExceptionTypes,
                    IncludeExceptionsForExcludedDocuments = unifiedExceptionFilter?.ExceptionFilter?.IncludeExceptionsForExcludedDocuments ?? true
                };

                // The critical count covers the same documents as the total it is taken from.
                return _exceptionManager.Count(unifiedExceptionFilter?.ExceptionFilter, excludeItems) -
                       _exceptionManager.Count(processingCriticalFilter, excludeItems);
            }

            return _exceptionManager.Count(unifiedExceptionFilter.ExceptionFilter, excludeItems);
        }

        private void ReprocessAllCriticalErrors(IEnumerable<UnifiedException> itemsToSkip, bool excludeItems = false)
        {
            // Skipped entries must match both Type and Id. A null itemsToSkip skips nothing
            // because the comparison with true treats null as no match. The query is deferred, so
            // each Any and Where below runs GetAllCriticalErrors again.
            var errorstoProcess = GetAllCriticalErrors(excludeItems: excludeItems).Where(exa => itemsToSkip?.Any(exb => exb.Type == exa.Type && exb.Id == exa.Id) != true);
            if (!errorstoProcess.Any())
                return;

            if (errorstoProcess.Any(ex => ex.Type == UnifiedExceptionType.ProcessingCritical))
            {
                _exceptionManager.ReProcess(errorstoProcess.Where(ex => ex.Type == UnifiedExceptionType.ProcessingCritical).Select(ex => new ExceptionItem(ex)));
                return;
            }

            if (errorstoProcess.Any(ex => ex.Type == UnifiedExceptionType.DataPopulationCritical))
            {
                // Data-population critical entries are retried as a whole: ReTryAll receives no
                // filter, no skip list and excludeItems false.
                _exportManager.ActiveExport?.Errors.ReTryAll(null, null, false);
            }
        }

        /// <summary>
        /// itemsToReprocess must not be null, because Any is called on it directly.
        /// </summary>
        private void ReprocessSelectedCriticalErrors(IEnumerable<UnifiedException> itemsToReprocess)
        {
            if (!itemsToReprocess.Any())
                return;

            if (itemsToReprocess.Any(ex => ex.Type == UnifiedExceptionType.ProcessingCritical))
            {
                _exceptionManager.ReProcess(itemsToReprocess.Where(ex => ex.Type == UnifiedExceptionType.ProcessingCritical).Select(ex => new ExceptionItem(ex)));
                return;
            }

            if (itemsToReprocess.Any(ex => ex.Type == UnifiedExceptionType.DataPopulationCritical))
            {
                _exportManager.ActiveExport?.Errors.ReTryAll(null, null, false);
            }
        }

        /// <summary>
        /// Uses the same Type-and-Id skip matching as ReprocessAllCriticalErrors and writes what
        /// remains through the selected-items path.
        /// </summary>
        private void SaveAllCriticalToCsv(string filename, IEnumerable<UnifiedException> itemsToSkip, bool excludeItems = false)
        {
            var errorstoProcess = GetAllCriticalErrors(excludeItems: excludeItems).Where(exa => itemsToSkip?.Any(exb => exb.Type == exa.Type && exb.Id == exa.Id) != true);

            SaveSelectedCriticalToCsv(filename, errorstoProcess);
        }

        /// <summary>
        /// Processing-critical entries go through the exception manager's CSV writer by Id.
        /// Data-population critical entries are written by SaveToFile in append mode after them.
        /// </summary>
        private void SaveSelectedCriticalToCsv(string filename, IEnumerable<UnifiedException> itemsToSave)
        {
            if (!itemsToSave.Any())
                return;

            if (itemsToSave.Any(ex => ex.Type == UnifiedExceptionType.ProcessingCritical))
            {
                _exceptionManager.SaveSelectedToCsv(filename, itemsToSave.Where(ex => ex.Type == UnifiedExceptionType.ProcessingCritical).Select(ex => ex.Id));
            }

            if (itemsToSave.Any(ex => ex.Type == UnifiedExceptionType.DataPopulationCritical))
            {
                SaveToFile(filename, itemsToSave.Where(ex => ex.Type == UnifiedExceptionType.DataPopulationCritical), append: true);
            }
        }

        /// <summary>
        /// Writes a header, then one row per item numbered from 1. Text columns are wrapped in
        /// double quotes, and null text becomes empty. The using block disposes the writer, which
        /// flushes any remaining output.
        /// </summary>
        private void SaveToFile(string filename, IEnumerable<UnifiedException> exceptionItems, bool append = false)
        {
            var rowNumber = 0;

            // Ten columns, matching the ten values appended for each row.
            var header = string.Join(",", "Number", "Created", "InventoryId", "ExportId", "SourceId", "Type", "SubType", "FileRef", "Message", "Detail");

            var line = new StringBuilder();

            var stringBuilder = new StringBuilder();

            using (TextWriter tw = new StreamWriter(filename, append, Encoding.UTF8))
            {
                tw.WriteLine(header);

                foreach (var exceptionItem in exceptionItems)
                {
                    rowNumber++;

                    line.Append(rowNumber);

                    line.Append(',');

                    // Created is shown in local time using the "g" short date and time pattern of
                    // the current culture.
                    line.Append(exceptionItem.Created.ToLocalTime().ToString("g"));

                    line.Append(',');

                    // DocumentId fills the InventoryId column.
                    line.Append(exceptionItem.DocumentId);

                    line.Append(',');

                    line.Append(exceptionItem.ExportId);

                    line.Append(',');

                    line.Append(exceptionItem.SourceId);

                    line.Append(',');

                    line.Append('"');

                    line.Append(exceptionItem.Type);

                    line.Append('"');

                    line.Append(',');

                    line.Append('"');

                    line.Append(exceptionItem.AnalysisExceptionType);

                    line.Append('"');

                    line.Append(',');

                    line.Append('"');

                    line.Append(exceptionItem.FileReference ?? "");

                    line.Append('"');

                    line.Append(',');

                    line.Append('"');

                    line.Append(exceptionItem.Message ?? "");

                    line.Append('"');

                    line.Append(',');

                    line.Append('"');

                    line.Append(exceptionItem.Detail ?? "");

                    line.Append('"');

                    // The line builder is reused for every row and cleared after its text is
                    // copied.
                    stringBuilder.AppendLine(line.ToString());

                    line.Clear();

                    // Rows are batched and written every 100 rows; with 250 items, writes happen
                    // after rows 100 and 200, and the last 50 rows are written below.
                    if (rowNumber % 100 == 0)
                    {
                        tw.Write(stringBuilder.ToString());

                        stringBuilder.Clear();
                    }
                }

                // Writes the final partial batch; nothing is written here when there were no items
                // or the row count was an exact multiple of 100.
                if (stringBuilder.Length > 0)
                {
                    tw.Write(stringBuilder.ToString());
                }
            }
        }

        #endregion Private Methods
    }
}
