namespace IXVARO.IxvaroInterop.Document
{
    /// <summary>
    /// This class provides document counts. Object is only intended to be returned from DocumentManager methods and should not be instantiated by any other code.
    /// </summary>
    public class DocumentCounts
    {
        /// <summary>
        /// Gets the total number of documents returned by the query
        /// </summary>
        public int TotalDocCount { get; set; }
        /// <summary>
        /// Gets the number of documents with Natives
        /// </summary>
        public int NativeCount { get; set; }
        /// <summary>
        /// Gets the total number of documents with OCR text
        /// </summary>
        public int OCRCount { get; set; }
        /// <summary>
        /// Gets the number of documents with extracted text
        /// </summary>
        public int TextCount { get; set; }
        /// <summary>
        /// Gets the total number of documents with image files
        /// </summary>
        public int ImageDocCount { get; set; }
        /// <summary>
        /// Gets the total number of image files for all documents
        /// </summary>
        public int ImageFileCount { get; set; }
    }
}
