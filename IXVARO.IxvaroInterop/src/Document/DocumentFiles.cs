using System.Collections.Generic;

namespace IXVARO.IxvaroInterop.Document
{
    /// <summary>
    /// Class to represent the Documetn Id and Source folder of a given document
    /// </summary>
    public class DocumentFiles
    {
        /// <summary>
        /// Document Id
        /// </summary>
        public int Id;

        /// <summary>
        /// Path of the indexed file
        /// </summary>
        public string IndexedFile;

        /// <summary>
        /// Full index path of the document
        /// </summary>
        public string IndexPath;

        /// <summary>
        /// All Documents Files
        /// </summary>
        public List<string> Files;
    }
}
