namespace IXVARO.Eda.Processes.Export.IxvaroDirect.Interop
{
    public interface IIxvaroCaseDirectory
    {
        /// <summary>
        /// Home and image directories of the IXVARO case.
        /// </summary>
        string HomeDirectory { get; }
        string ImageDirectory { get; }
    }
}
