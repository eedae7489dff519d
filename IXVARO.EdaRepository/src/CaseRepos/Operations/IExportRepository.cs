/*
 * Declares the contract for export records. It extends ILegacyUpdateExportRepository, so any
 * implementation also supplies legacy export configuration. Members add, look up, rename and
 * delete exports, read and set ExportState, record failure text and cancellation requests, and
 * update the stored config, detail and session id.
 */
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Exports;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    public interface IExportRepository : ILegacyUpdateExportRepository
    {
        Export AddExport(Export newExport);
        void ClearExtractedNativeFilePaths(IEnumerable<int> inventoryIds);
        /// <summary>
        /// DeleteExport returns an int, while DeleteExportPermanently returns nothing;
        /// GetAllExports separately has an includeDeletedExports switch.
        /// </summary>
        int DeleteExport(int exportId);
        void DeleteExportPermanently(int exportId);
        void ExportFailed(int exportId, string error);
        ICollection<string> GetAllExportNames();
        IDictionary<int, string> GetAllExportNamesById();
        ICollection<Export> GetAllExports(bool includeDeletedExports);
        ICollection<Export> GetExports(IEnumerable<int> exportIds);
        Export GetExport(int exportId);
        Export GetExportByName(string exportName);
        ExportState GetExportState(int exportId);
        string GetExportStatusChecksum(int exportId);
        Export GetFirstExport();
        Export GetLastIxvaroDirectExport();
        string GetParentExportName(int pid);
        bool IsExportCancelled(int exportId);
        bool IsExportRunning();
        bool IsExportCancelledOrFailed(int exportId);
        void QueueLoadFileGeneration(Export export, string detail);
        void RenameExport(int exportId, string newName);
        void RequestCancellation(int exportId);
        void SetExportState(int exportId, ExportState state);
        void UpdateConfig(int exportId, string configValue);
        void UpdateDetail(int exportId, string exportDetail);
        void UpdateLastExport(Export export);
        void UpdateIxvaroSessionId(int exportId, int ixvaroSessionId);
        /// <summary>
        /// Adds a preserveError flag to what SetExportState takes; use this form where a state
        /// change must decide what happens to a stored error.
        /// </summary>
        void UpdateState(int exportId, ExportState state, bool preserveError);
    }
}
