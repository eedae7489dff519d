using IXVARO.IxvaroInterop.EdFolders;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    public interface IIxvaroEdFolderManager
    {
        /// <summary>
        /// Looks up the IXVARO folder for a given name.
        /// </summary>
        EdFolder GetEdFolder(string folderName);
    }
}
