/*
 * Declares the contract for managing exports: creating, naming, queuing, cancelling and deleting
 * them, tracking their state, locations and configuration, and logging, counting, filtering and
 * saving their errors. Implementers also take on every member of IExportLegacyUpdate, which the
 * interface extends. Many error queries share the optional excludeItems flag, which defaults to
 * false. The filtered queries also share an optional exceptionFilters sequence that may be left as
 * null and an includeFilteredDocuments flag that defaults to true. Callers that omit these get the
 * same defaults in the counting, paging and saving methods.
 */
using System;
using System.Collections.Generic;
using IXVARO.Eda.Processes.Export;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;
using IXVARO.EdaData.Exports;
using IXVARO.EdaData.Inventory;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    /// <summary>
    /// Anything typed as IExportModel can also be used wherever IExportLegacyUpdate is expected,
    /// since the interface inherits it.
    /// </summary>
    public interface IExportModel : IExportLegacyUpdate
    {
        int AddExportLocation(ExportLocation newLocation);
        bool AnyExcludedItems();
        bool AnyFilteredExportErrors(int exportId, IEnumerable<ExceptionFilter> exceptionFilters = null, bool includeFilteredDocuments = true, bool excludeItems = false);
        void AssignExportLocationIds(Export export);
        void ClearExtractedNativeFilePaths(IEnumerable<int> inventoryIds);
        /// <summary>
        /// isApiExport is optional and defaults to false when a caller passes only a name and a
        /// type.
        /// </summary>
        Export CreateExport(string name, ExportType type, bool isApiExport = false);
        Export CreateSubSetExport(string name, SubsetGenerator subSet);
        int DeleteExport(int exportId);
        void DeleteExportPermanently(int exportId);
        void ExcludeItems(IEnumerable<int> inventoryIds);
        void ExportFailed(int exportId, Exception ex);
        Export GetActiveExport();
        ICollection<ExportError> GetAllExportErrors();
        IDictionary<int, string> GetAllExportNamesById();
        ICollection<Export> GetAllExports(bool includeDeletedExports = false);
        ICollection<Export> GetExports(IEnumerable<int> exportIds);
        int GetCountOfExportErrors(int exportId, bool excludeItems = false);
        string GetDefaultExportName();
        IEnumerable<ExceptionFilterValue> GetExceptionFilterValues(int exportId, ExceptionFilterType filterType, bool excludeItems = false);
        Export GetExport(int exportId);
        Export GetExportByName(string exportName);
        ExportError GetExportErrorById(int exportErrorId, int exportId);
        long GetExportErrorChecksum(int exportId, bool excludeItems = false);
        int GetExportLocationId(Export export);
        ExportState GetExportState(int exportId);
        string GetExportStatusChecksum(int exportId);
        IDictionary<int, string> GetFileNamesForErrors(IEnumerable<int> exportErrorIds);
        /// <summary>
        /// Pages differently from GetPagedExportErrorsByExportId: the caller passes the id of the
        /// last error it received and a page size, not a page number and items per page.
        /// </summary>
        IEnumerable<ExportError> GetFilteredErrors(int exportId, int lastReturnedId, int pageSize, IEnumerable<ExceptionFilter> exceptionFilters = null, bool includeFilteredDocuments = true, bool excludeItems = false);
        int GetFilteredErrorsCount(int exportId, IEnumerable<ExceptionFilter> exceptionFilters = null, bool includeFilteredDocuments = true, bool excludeItems = false);
        Export GetLastIxvaroDirectExport();
        int GetLastExportErrorId(int exportId, bool excludeItems = false);
        ICollection<ExportLocation> GetLocationsForExport(int exportId);
        ICollection<ExportErrorDisplayData> GetPagedExportErrorsByExportId(int pageNumber, int numberOfItemsPerPage, int exportId, bool excludeItems = false);
        string GetParentExportName(int pid);
        ICollection<ExportLocation> GetPendingLocations(int exportId);
        bool IsExportCancelled(int exportId);
        bool IsExportCancelledOrFailed(int exportId);
        bool IsExportRunning();
        int LocationSyncIsComplete(int exportId);
        /// <summary>
        /// detail and data are optional and default to empty strings; LogExportErrors takes the
        /// same arguments but a sequence of inventory ids in place of one.
        /// </summary>
        void LogExportError(int exportId, int inventoryId, ExportErrorCategory category, string message, string detail = "", string data ="");
        void LogExportErrors(int exportId, IEnumerable<int> inventoryIds, ExportErrorCategory category, string message, string detail = "", string data = "");
        /// <summary>
        /// checkCaseProcessingForDirectExports defaults to true and procSessId to 0 when omitted.
        /// </summary>
        void QueueExportJob(Export export, bool checkCaseProcessingForDirectExports = true, int procSessId = 0);
        void QueueLoadFileGeneration(Export export);
        void RenameExport(int exportId, string newName);
        void RequestCancellation(int exportId);
        void SaveExcludedExportErrorsToFile(string filename, bool append);
        void SaveExportErrorsToFile(string filename, int exportId);
        /// <summary>
        /// Both the filters and errorIdsToSkip may be left as null; append defaults to true here
        /// and in SaveToFileSelected, while SaveExcludedExportErrorsToFile requires it explicitly.
        /// </summary>
        void SaveToFileFiltered(string filename, int exportId, IEnumerable<ExceptionFilter> exceptionFilters = null, IEnumerable<int> errorIdsToSkip = null, bool includeFilteredDocuments = true, bool append = true, bool excludeItems = false);
        void SaveToFileSelected(string filename, int exportId, IEnumerable<int> errorIdsToSave, bool append = true);
        int SetLocationIsComplete(int id, bool isComplete);
        /// <summary>
        /// Configuration can be updated from a whole Export or from an id plus an ExportConfig;
        /// UpdateDetail likewise accepts either a string or an ExportDetail.
        /// </summary>
        void UpdateConfig(Export export);
        void UpdateConfig(int exportId, ExportConfig config);
        void UpdateDetail(int exportId, string exportDetail);
        void UpdateDetail(int exportId, ExportDetail exportDetail);
        void UpdateLastExport(Export export, DateTime? lastExport);
        void UpdateIxvaroSessionId(int exportId, int ixvaroSessionId);
        /// <summary>
        /// preserveError is optional and defaults to false.
        /// </summary>
        void UpdateState(int exportId, ExportState state,bool preserveError=false);
    }
}
