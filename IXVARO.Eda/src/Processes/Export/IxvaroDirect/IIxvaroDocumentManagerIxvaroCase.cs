using IXVARO.Eda.Processes.Export.IxvaroDirect.Interop;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    /// <summary>
    /// What the document manager needs of an IXVARO case: documents, their relations, their
    /// source application and their sources.
    /// </summary>
    public interface IIxvaroDocumentManagerIxvaroCase :
        IIxvaroCaseDocumentManager,
        IIxvaroCaseRelationshipManager,
        IIxvaroCaseSourceAppManager,
        IIxvaroCaseSourceManager
    {
    }
}
