/*
 * Decides, for each load-file document, whether to skip, overwrite or create its case record, and
 * hands the work to the document manager. WriteDocument checks whether the record exists, caches
 * an attachment's parent, and builds the export document through the creator. It then calls Update
 * or Create and returns the case Id from the EdaId lookup. WriteErrorDocument makes the same
 * choice for error records. The tag, field and session managers are only held and exposed; the
 * factory passes the case object for all three.
 */
using IXVARO.Eda.Models;
using IXVARO.Eda.Processes.Export.IxvaroDirect.Interop;
using IXVARO.IxvaroInterop.EdSessions;
using System.Collections.Generic;
using System.Linq;
using IXVARO.IxvaroInterop.Fields;
using IXVARO.IxvaroInterop;
using Models = IXVARO.Eda.Models;
using IxvaroInterop = IXVARO.IxvaroInterop;
using System.Collections;
using System.Data.SqlClient;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    public class IxvaroDocumentWriter : IIxvaroDocumentWriter
    {
        private readonly IIxvaroExportDocCreator _ixvaroExportDocCreator;
        private readonly IIxvaroDocumentManager _ixvaroDocumentManager;

        public IxvaroDocumentWriter(
            IIxvaroExportDocCreator ixvaroExportDocCreator,
            IIxvaroDocumentManager ixvaroDocumentManager,
            IIxvaroCaseTagManager ixvaroTagManager,
            IIxvaroCaseFieldManager ixvaroFieldManager,
            IIxvaroCaseSessionManager ixvaroSessionManager,
            EdSession ixvaroSession)
        {
            _ixvaroExportDocCreator = ixvaroExportDocCreator;
            _ixvaroDocumentManager = ixvaroDocumentManager;

            IxvaroTagManager = ixvaroTagManager;
            FieldManager = ixvaroFieldManager;
            SessionManager = ixvaroSessionManager;
            IxvaroSession = ixvaroSession;
        }

        public EdSession IxvaroSession { get; }

        public IIxvaroCaseSessionManager SessionManager { get; }

        public void UpdateEdaIdLookup(IEnumerable<int> edaIds, string edaCaseGuid, IDictionary<int, int> edaDelDocMap)
        {
            _ixvaroDocumentManager.UpdateEdaIdLookup(edaIds, edaCaseGuid, edaDelDocMap);
        }

        public int WriteDocument(ExportLoadFileDocument exportLoadFileDocument, int exportId, ExportDuplicateHandling duplicateHandling)
        {
            // An existing document under Skip returns its current case Id at once, before any
            // export document is built or any file is touched.
            bool docExists = _ixvaroDocumentManager.DocumentExists(exportLoadFileDocument.EdaId);
            if (docExists && duplicateHandling == ExportDuplicateHandling.Skip)
            {
                return _ixvaroDocumentManager.GetIxvaroId(exportLoadFileDocument.EdaId);
            }

            if (exportLoadFileDocument.IsAttachment)
            {
                // The parent is cached before the export document is built, because the factory
                // gives the creator the same cache the manager fills.
                _ixvaroDocumentManager.EnsureParentInfoIsCached(exportLoadFileDocument.EdaId, exportLoadFileDocument.FamilyPid);
            }

            IxvaroExportDocument ixvaroExportDoc = _ixvaroExportDocCreator.CreateIxvaroExportDocument(exportLoadFileDocument);

            // Only an existing document under Update handling is overwritten; every other
            // combination, including a new document, goes to Create.
            if (docExists && duplicateHandling == ExportDuplicateHandling.Update)
            {
                _ixvaroDocumentManager.Update(ixvaroExportDoc);
            }
            else
            {
                _ixvaroDocumentManager.Create(ixvaroExportDoc);
            }

            // After Create, the Id is found through the lookup entry that Create added.
            return _ixvaroDocumentManager.GetIxvaroId(exportLoadFileDocument.EdaId);
        }

        public void WriteErrorDocument(ExportLoadFileDocument exportDoc, int exportId, ExportDuplicateHandling duplicateHandling)
        {
            IxvaroExportDocument ixvaroExportDoc = _ixvaroExportDocCreator.CreateIxvaroExportErrorDoc(exportDoc);

            // Only an existing document under Update handling gets its error message updated;
            // every other combination creates a new error record.
            if (_ixvaroDocumentManager.DocumentExists(exportDoc.EdaId) && duplicateHandling == ExportDuplicateHandling.Update)
            {
                _ixvaroDocumentManager.UpdateErrorDoc(ixvaroExportDoc);
                return;
            }

            _ixvaroDocumentManager.CreateErrorDoc(ixvaroExportDoc);
        }

        /// <summary>
        /// Alias of IxvaroTagManager; both return the same object.
        /// </summary>
        public IIxvaroCaseTagManager TagManager => IxvaroTagManager;

        public IIxvaroCaseFieldManager FieldManager { get; }

        public IIxvaroCaseTagManager IxvaroTagManager { get; }
    }
}
