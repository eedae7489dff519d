/*
 * Declares the contract a case store implements for exception records tied to inventory items.
 * Records can be added one at a time or in bulk. They can be deleted by exception id, by inventory
 * id and activity, or by type. They can be queried with type lists and ExceptionFilter sets. The
 * filtered query members come as a check, a count, a list, an id-cursor page and a last-id lookup
 * that all take the same types, filters, includeFilteredDocuments and excludeItems arguments, so a
 * caller passing identical arguments to each is working over one result set. Every excludeItems
 * parameter defaults to false.
 */
using System;
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    public interface IExceptionItemRepository
    {
        void AddExceptions(IEnumerable<ExceptionItem> items, bool incrementSourceCounters);
        void AddInventoryException(int sourceId, int agentInstanceId, EdaExceptionCategory category, EdaExceptionType exceptionType, string fileRef, string message, string detail, int procSessId);
        /// <summary>
        /// Takes one Exception object and a sequence of inventory ids in a single call, unlike
        /// AddInventoryException, which takes one source id with separate message and detail
        /// strings.
        /// </summary>
        void AddQueueException(int agentInstanceId, IEnumerable<int> inventoryIds, Activities activity, EdaExceptionCategory category, EdaExceptionType type, Exception ex, int procSessId);
        bool AnyExcludedItems();
        /// <summary>
        /// Shares its argument list with CountFilteredExceptions, GetFilteredExceptions and
        /// GetFilteredLastExceptionId; keep the lists identical across these calls when adding a
        /// parameter.
        /// </summary>
        bool AnyFilteredExceptions(IEnumerable<EdaExceptionType> types, IEnumerable<ExceptionFilter> exceptionFilters, bool includeFilteredDocuments, bool excludeItems = false);
        int CountFilteredExceptions(IEnumerable<EdaExceptionType> types, IEnumerable<ExceptionFilter> exceptionFilters, bool includeFilteredDocuments, bool excludeItems = false);
        void DeleteException(int exceptionId);

        /// <summary>
        /// Delete an exception for which the item is being successfully processed
        /// </summary>
        void DeleteException(int inventoryId, Activities activity);

        /// <summary>
        /// The three DeleteExceptions overloads take a list of exception ids, one type with
        /// inventory ids, or a collection of types with a config string; only the last one returns
        /// a count.
        /// </summary>
        void DeleteExceptions(IEnumerable<int> exceptionIds);
        void DeleteExceptions(EdaExceptionType exceptionType, IEnumerable<int> inventoryIds);
        int DeleteExceptions(ICollection<EdaExceptionType> exceptionTypes, string config);
        int DeleteIndexExceptions(EdaExceptionType exceptionType, Activities activity, int indexStorageID);
        bool DoesInventoryItemHaveExceptionTypes(int inventoryItemId, ICollection<EdaExceptionType> exceptionTypes);
        void ExcludeItems(IEnumerable<int> ids);
        ICollection<int> FindItemsWithReProcessableExceptions(IEnumerable<int> inventoryIds, IEnumerable<EdaExceptionType> exceptionTypes);
        ICollection<OcrExceptionInfo> GetAndDeleteOcrExceptions(int inventoryId, bool includeNoContentException);
        long GetChecksum(bool excludeItems = false);
        IDictionary<EdaExceptionType, int> GetCountsByType(ExceptionFilter exceptionFilter, bool excludeItems = false);
        IDictionary<EdaExceptionType, int> GetCountsByType(bool excludeItems = false);
        ICollection<ExceptionDetailData> GetExceptionDetailData();
        ICollection<ExceptionFilterValue> GetExceptionFilterValues(ExceptionFilterType filterType, bool excludeItems = false);
        ExceptionItem GetExceptionItem(int inventoryId, EdaExceptionType exceptionType);
        ICollection<ExceptionItem> GetExceptionItems(IEnumerable<int> exceptionItemIds);
        ICollection<ExceptionItem> GetExcludedExceptionItems();
        ICollection<ExceptionItem> GetFilteredExceptions(IEnumerable<EdaExceptionType> types, IEnumerable<ExceptionFilter> exceptionFilters, bool includeFilteredDocuments, bool excludeItems = false);
        /// <summary>
        /// Paged overload with an id cursor: lastReturnedId and pageSize come first, followed by
        /// the same filter arguments as the unpaged form.
        /// </summary>
        ICollection<ExceptionItem> GetFilteredExceptions(int lastReturnedId, int pageSize, IEnumerable<EdaExceptionType> types, IEnumerable<ExceptionFilter> exceptionFilters, bool includeFilteredDocuments, bool excludeItems = false);
        int GetFilteredLastExceptionId(IEnumerable<EdaExceptionType> types, IEnumerable<ExceptionFilter> exceptionFilters, bool includeFilteredDocuments, bool excludeItems = false);
        ICollection<int> GetInventoryIDsForExceptionType(EdaExceptionType exceptionType);
        /// <summary>
        /// Pages by pageNumber and numberOfItemsPerPage with a single ExceptionFilter, rather than
        /// by the id cursor used by GetFilteredExceptions.
        /// </summary>
        ICollection<ExceptionItem> GetPagedFilterableExceptionItems(IEnumerable<EdaExceptionType> exceptionTypes, ExceptionFilter filter, int pageNumber, int numberOfItemsPerPage);
        ICollection<ExceptionItem> GetProcessableExceptionItems(IEnumerable<EdaExceptionType> types, ExceptionFilter exceptionFilter);
        ICollection<SourceIdInformation> GetSourceIdInformation(EdaExceptionType type, IEnumerable<int> inventoryIds);
        bool InventoryItemHasException(int inventoryId);
    }
}
