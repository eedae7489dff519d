/*
 * Exposes a case's exceptions model through the IExceptionManager contract: listing, paging,
 * counting, checksums, filter values, exclusion, reprocessing and CSV export. Every filtered call
 * first converts the contract filter with ConvertToEdaExceptionTypes and ConvertToEdaFilters. It
 * passes IncludeExceptionsForExcludedDocuments, or true when the filter is null, and wraps each
 * returned model in ExceptionItem. Properties is a snapshot taken at construction, and changes to
 * it reach the case only when UpdateProperties is called. Reprocessing goes through a separate
 * IXVARO.Eda.ExceptionManager created on each call.
 */
using EdaIntegrationContract;
using EdaIntegrationContract.Exceptions;
using IXVARO.Eda.Models;
using System.Collections.Generic;
using System.Linq;
using EdaExceptionType = IXVARO.EdaData.EdaExceptionType;
using KeyValuePair = System.Collections.Generic.KeyValuePair<EdaIntegrationContract.Exceptions.ExceptionType, int>;

namespace Ixvaro.EdaIntegration.Exceptions
{
    public class ExceptionManager : IExceptionManager
    {
        /// <summary>
        /// The case whose ExceptionsModel receives every query and whose Properties are read at
        /// construction and written by UpdateProperties.
        /// </summary>
        private readonly IEdaCase EdaCase;

        /// <summary>
        /// Properties is built here, so it holds the case's values as they were when this manager
        /// was created, not as they are later.
        /// </summary>
        internal ExceptionManager(IEdaCase edaCase)
        {
            EdaCase = edaCase;
            Properties = new ExceptionProperties(edaCase);
        }

        public IExceptionProperties Properties { get; private set; }

        /// <summary>
        /// The result is copied into a list sorted by ascending Id. A null filter sends null types,
        /// null filters and true for including exceptions on excluded documents.
        /// </summary>
        public IEnumerable<IExceptionItem> All(IExceptionFilter filter = null, bool excludeItems = false)
        {
            return EdaCase.ExceptionsModel.GetFilteredExceptions(ConvertToEdaExceptionTypes(filter),
                ConvertToEdaFilters(filter), filter?.IncludeExceptionsForExcludedDocuments ?? true, excludeItems)
                .OrderBy(p => p.Id)
                .Select(x => new ExceptionItem(x))
                .ToList();
        }

        public bool Any(IExceptionFilter filter = null, bool excludeItems = false)
        {
            return EdaCase.ExceptionsModel.AnyFilteredExceptions(ConvertToEdaExceptionTypes(filter),
                ConvertToEdaFilters(filter), filter?.IncludeExceptionsForExcludedDocuments ?? true, excludeItems);
        }

        public bool AnyExcludedItems()
        {
            return EdaCase.ExceptionsModel.AnyExcludedItems();
        }

        /// <summary>
        /// A missing id throws EdaApiException with the id in its message; this method never
        /// returns null.
        /// </summary>
        public IExceptionItem ById(int id)
        {
            var exception = EdaCase.ExceptionsModel.GetExceptionItems(new[] { id }).FirstOrDefault();
            if (exception == null)
                throw new EdaApiException("An exception with the specified Id does not exist - " + id);

            return new ExceptionItem(exception);
        }

        public long Checksum(bool excludeItems = false)
        {
            return EdaCase.ExceptionsModel.GetChecksum(excludeItems);
        }

        public int Count(IExceptionFilter filter = null, bool excludeItems = false)
        {
            return EdaCase.ExceptionsModel.CountFilteredExceptions(ConvertToEdaExceptionTypes(filter),
                ConvertToEdaFilters(filter), filter?.IncludeExceptionsForExcludedDocuments ?? true, excludeItems);
        }

        /// <summary>
        /// Each EDA key is mapped back through FromEdaExceptionType. EDA types with no case there
        /// all become Unknown, and because the result is a list rather than a dictionary, Unknown
        /// can appear more than once.
        /// </summary>
        public List<KeyValuePair> CountsByType(IExceptionFilter filter = null, bool excludeItems = false)
        {
            return
                EdaCase.ExceptionsModel.GetCountsByType(ConvertToEdaExceptionTypes(filter), ConvertToEdaFilters(filter),
                filter?.IncludeExceptionsForExcludedDocuments ?? true, excludeItems).Select(
                    x =>
                        new KeyValuePair(x.Key.FromEdaExceptionType(), x.Value)
                    ).ToList();
        }

        /// <summary>
        /// Lists every match with excludeItems left false, then excludes those ids in a second
        /// call. A null filter selects all exceptions.
        /// </summary>
        public void DismissErrors(IExceptionFilter filter = null)
        {
            var results = All(filter);
            ExcludeItems(results.Select(e => e.Id));
        }

        public void ExcludeItems(IEnumerable<int> ids)
        {
            EdaCase.ExceptionsModel.ExcludeItems(ids);
        }

        public List<IExceptionFilterValue> FilterValues(ExceptionFilterType filterType, bool excludeItems = false)
        {
            return EdaCase.ExceptionsModel.GetExceptionFilterValues(filterType.ToEdaExceptionFilterType(), excludeItems).Select(x => new ExceptionFilterValue(x)).ToList<IExceptionFilterValue>();
        }

        public int LastExceptionId(IExceptionFilter filter = null, bool excludeItems = false)
        {
            return EdaCase.ExceptionsModel.GetFilteredLastExceptionId(ConvertToEdaExceptionTypes(filter), ConvertToEdaFilters(filter), filter?.IncludeExceptionsForExcludedDocuments ?? true, excludeItems);
        }

        /// <summary>
        /// Works as keyset paging: the caller passes the Id of the last item it has seen. Unlike
        /// All, the model's sequence is neither sorted nor copied here, so it is wrapped lazily.
        /// </summary>
        public IEnumerable<IExceptionItem> NextPage(int lastItemId, int pageSize, IExceptionFilter filter = null, bool excludeItems = false)
        {
            return EdaCase.ExceptionsModel.GetFilteredExceptions(lastItemId, pageSize, ConvertToEdaExceptionTypes(filter), ConvertToEdaFilters(filter), filter?.IncludeExceptionsForExcludedDocuments ?? true, excludeItems).Select(x => new ExceptionItem(x));
        }

        /// <summary>
        /// Each item is cast to ExceptionItem, so any other IExceptionItem implementation throws
        /// InvalidCastException. The list is built before the model call.
        /// </summary>
        public void ReProcess(IEnumerable<IExceptionItem> exceptions)
        {
            var exceptionModel = new IXVARO.Eda.ExceptionManager(EdaCase);
            var exceptionItems = exceptions.Select(p => ((ExceptionItem)p).ToModel()).ToList();
            exceptionModel.ReProcess(exceptionItems);
        }

        /// <summary>
        /// The ids to skip are passed to the reprocess call rather than removed from the query
        /// results. A null exceptionsToExclude gives an empty skip list, and the filter may be
        /// null.
        /// </summary>
        public void ReProcessAll(IExceptionFilter filter, IEnumerable<IExceptionItem> exceptionsToExclude = null,
            bool excludeItems = false)
        {
            var exceptionModel = new IXVARO.Eda.ExceptionManager(EdaCase);
            var types = ConvertToEdaExceptionTypes(filter);
            var edaFilters = ConvertToEdaFilters(filter);
            var exceptionIdsToSkip = exceptionsToExclude?.Select(p => p.Id).ToList()?? new List<int>();
            var results = EdaCase.ExceptionsModel.GetFilteredExceptions(types, edaFilters, filter?.IncludeExceptionsForExcludedDocuments ?? true, excludeItems);
            exceptionModel.ReProcess(results, exceptionIdsToSkip);
        }

        public void SaveAllToCsv(string filename, IEnumerable<int> exceptionIdsToSkip = null, IExceptionFilter filter = null,
            bool excludeItems = false)
        {
            EdaCase.ExceptionsModel.SaveFilteredExceptionsToFile(filename, exceptionIdsToSkip, ConvertToEdaExceptionTypes(filter),
                ConvertToEdaFilters(filter), filter?.IncludeExceptionsForExcludedDocuments ?? true, true, excludeItems);
        }

        public void SaveExcludedToCsv(string filename, bool append)
        {
            EdaCase.ExceptionsModel.SaveExcludedExceptionsToFile(filename, append);
        }

        public void SaveSelectedToCsv(string filename, IEnumerable<int> exceptionIdsToSave)
        {
            EdaCase.ExceptionsModel.SaveExceptionsToFile(filename, exceptionIdsToSave);
        }

        /// <summary>
        /// The cast always succeeds because Properties has a private setter and the constructor
        /// sets it to an ExceptionProperties.
        /// </summary>
        public void UpdateProperties()
        {
            ((ExceptionProperties)Properties).CopyTo(EdaCase.Properties);
        }

        /// <summary>
        /// A null filter returns null, but a filter with null Types returns an empty list, so the
        /// two cases stay distinct for the model. Example: Types {ConversionError, Grouping} gives
        /// {UnsupportedObjectType, GroupedNatives}.
        /// </summary>
        internal static IEnumerable<EdaExceptionType> ConvertToEdaExceptionTypes(IExceptionFilter filter)
        {
            if (filter == null)
                return null;

            var types = new List<EdaExceptionType>();
            if (filter.Types != null)
                types.AddRange(filter.Types.Select(x => x.ToEdaExceptionType()));

            return types;
        }

        /// <summary>
        /// Flattens the four id sets into one list of typed records, in the order custodian, file
        /// type, import set, source. Example: CustodianIds {3} and SourceIds {7, 8} give [Custodian
        /// 3, Source 7, Source 8]. A filter whose four sets are all null gives an empty list, not
        /// null.
        /// </summary>
        internal static IEnumerable<IXVARO.EdaData.Exceptions.ExceptionFilter> ConvertToEdaFilters(IExceptionFilter filter)
        {
            if (filter == null)
                return null;

            var edaFilters = new List<IXVARO.EdaData.Exceptions.ExceptionFilter>();

            if (filter.CustodianIds != null)
                edaFilters.AddRange(filter.CustodianIds.Select(x => new IXVARO.EdaData.Exceptions.ExceptionFilter
                {
                    FilterType = IXVARO.EdaData.ExceptionFilterType.Custodian,
                    FilterValueID = x
                }));

            if (filter.FileTypeIds != null)
                edaFilters.AddRange(filter.FileTypeIds.Select(x => new IXVARO.EdaData.Exceptions.ExceptionFilter()
                {
                    FilterType = IXVARO.EdaData.ExceptionFilterType.FileType,
                    FilterValueID = x
                }));

            if (filter.ImportSetIds != null)
                edaFilters.AddRange(filter.ImportSetIds.Select(x => new IXVARO.EdaData.Exceptions.ExceptionFilter()
                {
                    FilterType = IXVARO.EdaData.ExceptionFilterType.ImportSet,
                    FilterValueID = x
                }));

            if (filter.SourceIds != null)
                edaFilters.AddRange(filter.SourceIds.Select(x => new IXVARO.EdaData.Exceptions.ExceptionFilter()
                {
                    FilterType = IXVARO.EdaData.ExceptionFilterType.Source,
                    FilterValueID = x
                }));

            return edaFilters;
        }

        /// <summary>
        /// Returns a new, empty filter for callers to fill in before passing it to the query
        /// methods.
        /// </summary>
        public IExceptionFilter NewExceptionFilter()
        {
            return new ExceptionFilter();
        }
    }
}
