/*
 * Describes an exporter contract. It exports a case's documents either in one call or one document
 * at a time into a given destination. It reports progress by the running count of exported files
 * and closes an export with a total count. It can also report file counts for an export and remove
 * an export by id.
 */
using DiscoveryPortal.Common;
using IXVARO.IxvaroInterop.Document;
using System.Collections.Generic;
using System.Threading;

namespace DiscoveryPortal.Ixvaro
{
    public interface IIxvaroExporter
    {
        /// <summary>
        /// The event is declared nullable, so an implementation can hold it with no subscribers.
        /// </summary>
        event ExportCompleteDelegate? ExportComplete;

        event ExportProgressDelegate ExportProgress;

        /// <summary>
        /// batchIds may be null, as its nullable type allows.
        /// </summary>
        void ExportFiles(IxvaroCaseId ixvaroCaseId, string caseConfigurationPath, IxvaroExport ixvaroExport, bool exportNativesAsLinks, IList<IxvaroDocumentId>? batchIds, CancellationToken cancellationToken);

        int ExportFile(IxvaroCaseId ixvaroCaseId,
            string caseConfigurationPath,
            IxvaroExport ixvaroExport,
            bool exportNativesAsLinks,
            IList<IxvaroDocumentId>? batchIds,
            DirectoryPath destination,
            ConcreteIxvaroDocument document,
            CancellationToken cancellationToken);


        FileCounts GetFileCounts(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId);

        void RemoveExport(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId);

        void CompleteExport(IxvaroCaseId ixvaroCaseId, IxvaroExport ixvaroExport, int totalFilesExported);

        void ReportExportProgress(int totalFilesExported);

    }
}
