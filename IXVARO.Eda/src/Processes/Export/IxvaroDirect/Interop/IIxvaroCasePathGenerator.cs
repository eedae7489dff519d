using IXVARO.IxvaroInterop.Document;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect.Interop
{
    public interface IIxvaroCasePathGenerator
    {
        /// <summary>
        /// Gives the native file path for a IXVARO document.
        /// </summary>
        string GetNativeFilePathForDocument(ConcreteIxvaroDocument ixvaroDocument);
    }
}
