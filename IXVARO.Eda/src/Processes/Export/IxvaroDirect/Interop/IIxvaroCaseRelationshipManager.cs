namespace IXVARO.Eda.Processes.Export.IxvaroDirect.Interop
{
    public interface IIxvaroCaseRelationshipManager
    {
        /// <summary>
        /// Links a child document to its parent by IXVARO id.
        /// </summary>
        void AttachDocument(int parentId, int childId);
        void UpdateEdaDupeId();
    }
}
