using IXVARO.IxvaroInterop.Document;
using System.Collections.Generic;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect.Interop
{
    /// <summary>
    /// Direct document access in the IXVARO case, including the EDA-to-IXVARO id lookup and document
    /// order.
    /// </summary>
    public interface IIxvaroCaseDocumentManager
    {
        IxvaroDocument NewDocument(string recordPath);
        ConcreteIxvaroDocument Create(IxvaroDocument document);
        /// <summary>
        /// Pages are updated too unless the caller passes false.
        /// </summary>
        void Update(ConcreteIxvaroDocument ixvaroDocument, bool updatePages = true);
        void UpdateIxvaroParentDupFamily(int ixvaroParentDupId);
        void UpdateError(int ixvaroId, string errorMessage);
        ConcreteIxvaroDocument GetDocument(int ixvaroId);
        ConcreteIxvaroDocument GetDocumentByEdaId(int edaDocumentId);
        void ResetExtendedProperties(ConcreteIxvaroDocument ixvaroDocument);
        void UpdateEdaIdLookup(IEnumerable<int> edaIds, string edaCaseGuid, IDictionary<int, int> edaDelDocMap);
        /// <summary>
        /// Records one EDA id to IXVARO id pair; GetIxvaroId and DocumentExists read from this lookup.
        /// </summary>
        void AddEdaIdLookup(int edaId, int ixvaroId);
        bool DocumentExists(int edaDocumentId);
        int GetIxvaroId(int edaDocumentId);
        /// <summary>
        /// Highest document order in use, so new documents can be placed after it.
        /// </summary>
        int GetMaxDocOrder();
    }
}
