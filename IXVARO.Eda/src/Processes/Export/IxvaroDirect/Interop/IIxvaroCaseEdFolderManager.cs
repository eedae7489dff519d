/*
 * Creates a named folder in the case and lists all folders.
 */
using IXVARO.IxvaroInterop.EdFolders;
using System.Collections.Generic;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect.Interop
{
    public interface IIxvaroCaseEdFolderManager
    {
        /// <summary>
        /// Creates and lists IXVARO folders.
        /// </summary>
        EdFolder CreateEdFolder(string folderName);
        /// <summary>
        /// The return type is written fully qualified but names the same EdFolder imported above.
        /// </summary>
        IEnumerable<IxvaroInterop.EdFolders.EdFolder> GetAllEdFolders();
    }
}
