using IXVARO.Eda.Models;
using IXVARO.Eda.Processes.Export.IxvaroDirect.Interop;
using IXVARO.IxvaroInterop.EdSessions;
using System.Collections.Generic;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    /// <summary>
    /// Creates and updates IXVARO documents, including error documents, and maps EDA ids to IXVARO ids.
    /// </summary>
    public interface IIxvaroDocumentManager
    {
        void Create(IxvaroExportDocument ixvaroExportDocument);
        int GetIxvaroId(int edaId);
        /// <summary>
        /// The map pairs EDA ids with the ids of deleted documents, alongside the EDA case guid.
        /// </summary>
        void UpdateEdaIdLookup(IEnumerable<int> edaIds, string edaCaseGuid, IDictionary<int, int> edaDelDocMap);
        bool DocumentExists(int edaId);
        void Update(IxvaroExportDocument ixvaroExportDocument);
        void CreateErrorDoc(IxvaroExportDocument ixvaroExportDocument);
        void UpdateErrorDoc(IxvaroExportDocument ixvaroExportDocument);
        /// <summary>
        /// Keeps the parent's family details cached so children written later can be attached to
        /// it.
        /// </summary>
        void EnsureParentInfoIsCached(int edaId, int familyPid);
    }
}
