/*
 * Declares the store of processing exceptions. Exceptions are added singly, in bulk, from
 * inventory work or from queue items, and deleted by id, type, inventory item, activity or index
 * storage. Reads share one set of arguments: a list of exception types, a list of ExceptionFilter
 * values and the flags includeFilteredDocuments and excludeItems. The any, count, page, last-id,
 * counts-by-type and save-to-file members all take that set, so a caller can pass the same
 * arguments to each. Deletes of one type can also be gathered through the batch model that
 * GetExceptionsBatchModel returns.
 */
using System;
using System.Collections.Generic;

using IXVARO.Eda.Data;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;
using IXVARO.EdaData.Queues;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    public interface IExceptionsModel
    {
        void AddException(ExceptionItem item);

        void AddInventoryException(int sourceId, int agentInstanceId, EdaExceptionCategory category, EdaExceptionType exceptionType, string fileRef, string message, string detail, int procSessId);

        void AddExceptions(IEnumerable<ExceptionItem> items);

        void AddQueueException(int agentInstanceId, IEnumerable<ProcessQueueItem> items, Activities activity, EdaExceptionCategory category, EdaExceptionType type, Exception ex, int procSessId);

        bool AnyExcludedItems();

        bool InventoryItemHasException(int inventoryId);

        bool DoesInventoryItemHaveExceptionTypes(int inventoryItemId, ICollection<EdaExceptionType> exceptionTypes);

        /// <summary>
        /// Unlike the void per-item delete overloads, this returns an int and takes an optional
        /// config string that defaults to null.
        /// </summary>
        int DeleteExceptions(ICollection<EdaExceptionType> exceptionTypes, string config = null);

        void DeleteException(int inventoryId, Activities activity);

        void DeleteException(int exceptionId);

        void DeleteExceptions(EdaExceptionType exceptionType, int inventoryId);

        void DeleteExceptions(EdaExceptionType exceptionType, IEnumerable<int> inventoryIds);

        void DeleteOcrExceptions(int inventoryId, bool includeNoContentException);

        /// <summary>
        /// indexStorageID defaults to -1 when the caller leaves it out.
        /// </summary>
        int DeleteIndexExceptions(EdaExceptionType exceptionType, Activities activity, int indexStorageID = -1);

        void ExcludeItems(IEnumerable<int> ids);

        /// <summary>
        /// Here and in both GetFilteredExceptions overloads, types and exceptionFilters default to
        /// null and includeFilteredDocuments defaults to true. CountFilteredExceptions and
        /// GetFilteredLastExceptionId require all three.
        /// </summary>
        bool AnyFilteredExceptions(IEnumerable<EdaExceptionType> types = null, IEnumerable<ExceptionFilter> exceptionFilters = null, bool includeFilteredDocuments = true, bool excludeItems = false);

        int CountFilteredExceptions(IEnumerable<EdaExceptionType> types, IEnumerable<ExceptionFilter> exceptionFilters, bool includeFilteredDocuments, bool excludeItems = false);

        IEnumerable<ExceptionItem> GetFilteredExceptions(IEnumerable<EdaExceptionType> types = null, IEnumerable<ExceptionFilter> exceptionFilters = null, bool includeFilteredDocuments = true, bool excludeItems = false);

        /// <summary>
        /// This overload takes the id of the last exception already returned plus a page size,
        /// instead of a page number. GetFilteredLastExceptionId takes the same filter arguments.
        /// </summary>
        IEnumerable<ExceptionItem> GetFilteredExceptions(int lastReturnedId, int pageSize, IEnumerable<EdaExceptionType> types = null, IEnumerable<ExceptionFilter> exceptionFilters = null, bool includeFilteredDocuments = true, bool excludeItems = false);

        int GetFilteredLastExceptionId(IEnumerable<EdaExceptionType> types, IEnumerable<ExceptionFilter> exceptionFilters, bool includeFilteredDocuments, bool excludeItems = false);

        ExceptionItem GetExceptionItem(int inventoryId, EdaExceptionType exceptionType);

        ICollection<ExceptionItem> GetExceptionItems(IEnumerable<int> exceptionItemIds);

        /// <summary>
        /// Returns a LazySqlQuery over ExceptionItem rather than a loaded collection. Both the item
        /// count and a single filter are passed in.
        /// </summary>
        LazySqlQuery<ExceptionItem> GetExceptionItemTypeQuery(IEnumerable<EdaExceptionType> exceptionTypes, ExceptionFilter filter, int itemCount);

        ICollection<ExceptionItem> GetProcessableExceptionItems(IEnumerable<EdaExceptionType> types, ExceptionFilter exceptionFilter = null);

        IDictionary<EdaExceptionType, int> GetCountsByType(ExceptionFilter exceptionFilter);
        /// <summary>
        /// The first overload takes one filter. This one takes the full set of types, filters and
        /// flags used by the other filtered reads.
        /// </summary>
        IDictionary<EdaExceptionType, int> GetCountsByType(IEnumerable<EdaExceptionType> types, IEnumerable<ExceptionFilter> filters, bool includeFilteredDocuments, bool excludeItems = false);

        /// <summary>
        /// The returned batch model is tied to the one exception type given here.
        /// </summary>
        IExceptionsBatchModel GetExceptionsBatchModel(EdaExceptionType exceptionType);

        ICollection<int> GetInventoryIDsForExceptionType(EdaExceptionType exceptionType);

        ICollection<ExceptionTypeSummaryData> GetExceptionSummaryData();

        ICollection<ExceptionDetailData> GetExceptionDetailData();

        ICollection<ExceptionFilterValue> GetExceptionFilterValues(int filterType, bool excludeItems = false);
        /// <summary>
        /// The overloads differ only in taking the filter type as a raw int or as an
        /// ExceptionFilterType.
        /// </summary>
        ICollection<ExceptionFilterValue> GetExceptionFilterValues(ExceptionFilterType filterType, bool excludeItems = false);

        /// <summary>
        /// Returns a long, and excludeItems defaults to false as it does in the filtered reads.
        /// </summary>
        long GetChecksum(bool excludeItems = false);

        void SaveExceptionsToFile(string filename, IEnumerable<int> itemIdsToSave);

        /// <summary>
        /// append defaults to false here and in SaveExcludedExceptionsToFile, so leaving it out
        /// starts a new file.
        /// </summary>
        void SaveExceptionsToFile(string filename, IEnumerable<ExceptionItem> exceptionItems, bool append = false);

        /// <summary>
        /// append defaults to true here, unlike the other save members, so leaving it out adds to
        /// an existing file. itemIdsToSkip defaults to null.
        /// </summary>
        void SaveFilteredExceptionsToFile(string filename, IEnumerable<int> itemIdsToSkip = null, IEnumerable<EdaExceptionType> types = null, IEnumerable<ExceptionFilter> exceptionFilters = null, bool includeFilteredDocuments = true, bool append = true, bool excludeItems = false);

        /// <summary>
        /// Saves current exceptions for all excluded items
        /// </summary>
        /// <param name="filename">File save path</param>
        /// <param name="append">Optional parameter writes exceptions to existing file rather than creating new file</param>
        void SaveExcludedExceptionsToFile(string filename, bool append = false);

        /// <summary>
        ///  Find Items with ProcessableExceptions
        /// </summary>
        ICollection<int> FindItemsWithReProcessableExceptions(IEnumerable<int> inventoryIds);
    }
}
