using IXVARO.FileIdentification;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    public interface IIxvaroSessionSourceManager
    {
        /// <summary>
        /// Returns the IXVARO source id for a source file; the parent's file category is passed with
        /// it.
        /// </summary>
        public int GetIxvaroSourceId(string sourceFile, string sourcePath, FileCategory parentCat);
    }
}
