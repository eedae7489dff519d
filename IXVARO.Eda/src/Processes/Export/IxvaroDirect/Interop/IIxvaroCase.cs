namespace IXVARO.Eda.Processes.Export.IxvaroDirect.Interop
{
    /// <summary>
    /// One open IXVARO case seen through all of its narrow interfaces.
    /// </summary>
    public interface IIxvaroCase :
        IIxvaroCaseVolumeManager,
        IIxvaroCaseCustodianManager,
        IIxvaroCaseEdFolderManager,
        IIxvaroCaseRelationshipManager,
        IIxvaroCaseSourceAppManager,
        IIxvaroCasePathGenerator,
        IIxvaroCaseDocumentManager,
        IIxvaroCaseSessionManager,
        IIxvaroCaseFieldManager,
        IIxvaroCaseDirectory,
        IIxvaroCaseTagManager,
        IIxvaroCaseSourceManager,
        IIxvaroDocumentManagerIxvaroCase,
        IIxvaroCasePropsManager
    {
    }
}
