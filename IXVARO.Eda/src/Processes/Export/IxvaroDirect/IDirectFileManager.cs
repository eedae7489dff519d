using IXVARO.IxvaroInterop.Document;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    /// <summary>
    /// Moves export files into a IXVARO document's place and deletes a native file that no longer
    /// applies.
    /// </summary>
    public interface IDirectFileManager
    {
        void MoveNativeFile(IxvaroExportFile exportFile, ConcreteIxvaroDocument ixvaroDoc);
        void MoveTextFile(IxvaroExportTextFile exportFile, ConcreteIxvaroDocument ixvaroDoc);
        void MoveTiffFile(IxvaroExportTiffFile exportFile, ConcreteIxvaroDocument ixvaroDoc);
        /// <summary>
        /// The bool reports whether an outdated native file was deleted.
        /// </summary>
        bool DeleteOutdatedNativeFile(IxvaroExportDocument exportDoc, ConcreteIxvaroDocument ixvaroDoc);
    }
}
