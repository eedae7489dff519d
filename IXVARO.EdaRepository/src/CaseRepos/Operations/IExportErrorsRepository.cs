/*
 * Declares the contract for export error records, most of them scoped by an export id. It follows
 * the exception repository's filtering shape: an emptiness check, a count and an id-cursor page
 * read, each taking an export id with the same filter, includeFilteredDocuments and excludeItems
 * arguments. Report members return ExportErrorJoin rows. Errors are written for one inventory id
 * or many through the two LogExportError members. Every excludeItems parameter defaults to false.
 */
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;
using IXVARO.EdaData.Exports;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    public interface IExportErrorsRepository
    {
        bool AnyExcludedItems();
        bool AnyFilteredExportErrors(int exportId, IEnumerable<ExceptionFilter> exceptionFilters, bool includeFilteredDocuments,
                                     bool excludeItems = false);
        void ExcludeItems(IEnumerable<int> inventoryIds);
        ICollection<ExportError> GetAllExportErrors();
        int GetCountOfExportErrors(int exportId, bool excludeItems = false);
        IEnumerable<ExceptionFilterValue> GetExceptionFilterValues(int exportId, ExceptionFilterType filterType, bool excludeItems = false);
        ICollection<ExportErrorJoin> GetExcludedExportErrors();
        ExportError GetExportErrorById(int exportErrorId, int exportId);
        long GetExportErrorChecksum(int exportId, bool excludeItems = false);
        ICollection<ExportErrorJoin> GetExportErrorDataForReport(int exportId);
        IDictionary<int, string> GetFileNamesForErrors(IEnumerable<int> exportErrorIds);
        /// <summary>
        /// Id-cursor paging uses lastReturnedId and pageSize, whereas
        /// GetPagedExportErrorsByExportId pages by page number and items per page instead.
        /// </summary>
        IEnumerable<ExportError> GetFilteredErrors(int exportId, int lastReturnedId, int pageSize, IEnumerable<ExceptionFilter> exceptionFilters,
                                                   bool includeFilteredDocuments, bool excludeItems = false);
        int GetFilteredErrorsCount(int exportId, IEnumerable<ExceptionFilter> exceptionFilters, bool includeFilteredDocuments, bool excludeItems = false);
        /// <summary>
        /// Adds an errorIdsToSkip sequence to the filter arguments that GetFilteredErrors and
        /// GetFilteredErrorsCount take.
        /// </summary>
        ICollection<ExportErrorJoin> GetFilteredExportErrorDataForReport(int exportId, IEnumerable<ExceptionFilter> exceptionFilters,
                                                                         IEnumerable<int> errorIdsToSkip, bool includeFilteredDocuments, bool excludeItems = false);
        /// <summary>
        /// Takes only the export id and excludeItems, not the filter arguments, so it is not
        /// narrowed the way the filtered reads are.
        /// </summary>
        int GetLastExportErrorId(int exportId, bool excludeItems = false);
        ICollection<ExportErrorDisplayData> GetPagedExportErrorsByExportId(int pageNumber, int numberOfItemsPerPage, int exportId, bool excludeItems = false);
        ICollection<ExportErrorJoin> GetSelectedErrors(int exportId, IEnumerable<int> errorIdsToSave);
        /// <summary>
        /// The single and bulk forms share category, message, detail and data arguments; the bulk
        /// form takes one set of them for a whole sequence of inventory ids.
        /// </summary>
        void LogExportError(int exportId, int inventoryId, ExportErrorCategory category, string message, string detail, string data);
        void LogExportErrors(int exportId, IEnumerable<int> inventoryIds, ExportErrorCategory category, string message, string detail, string data);
    }
}
