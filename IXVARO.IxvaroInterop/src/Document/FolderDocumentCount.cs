namespace IXVARO.IxvaroInterop.Document
{
    /// <summary>
    /// This class provides folder document count including a document count and file path.
    /// </summary>
    public class FolderDocumentCount
    {
        /// <summary>
        /// Gets the Document file path
        /// </summary>
        public string Path { get; internal set; }
        /// <summary>
        /// Gets the document count value
        /// </summary>
        public int DocumentCount { get; internal set; }
    }
}
