using IXVARO.Eda.Processes.Export.IxvaroDirect.Interop;
using IXVARO.Eda.Models;
using IXVARO.IxvaroInterop.EdSessions;
using System.Collections.Generic;
using IXVARO.IxvaroInterop.Document;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    /// <summary>
    /// This class is responsible for writing ExportLoadFileDocument to Eclipse data line 
    /// by utilizing the classes; IxvaroDocumentFactory -which is responsible for creating IxvaroDocument by using 
    /// ExportLoadFileDocument, IxvaroDocumentWriterConfig and IxvaroExportInfo- and IxvaroExportDocument -which is the 
    /// class for writing IxvaroDocument and related ExportLoadFileDocument to Eclipse data line-
    /// </summary>
    public interface IIxvaroDocumentWriter
    {
        /// <summary>
        /// Writes one export document to the IXVARO case; how duplicates are handled is decided by
        /// duplicateHandling.
        /// </summary>
        int WriteDocument(ExportLoadFileDocument exportLoadFileDocument, int exportId,
            ExportDuplicateHandling duplicateHandling);

        /// <summary>
        /// Case managers exposed so callers use the same tag, field and session handling as the
        /// writer.
        /// </summary>
        IIxvaroCaseTagManager TagManager { get; }
        IIxvaroCaseFieldManager FieldManager { get; }
        IIxvaroCaseSessionManager SessionManager { get; }

        EdSession IxvaroSession { get; }
        void UpdateEdaIdLookup(IEnumerable<int> edaIds, string edaCaseGuid, IDictionary<int, int> edaDelDocMap);
        /// <summary>
        /// Writes a placeholder error record for a document that could not be written normally.
        /// </summary>
        void WriteErrorDocument(ExportLoadFileDocument exportDoc, int exportId, ExportDuplicateHandling duplicateHandling);
    }
}
