namespace VELMELIA.Communicator.Fields
{
    /// <summary>
    /// Represents an extracted section of text from a document. Can exist in-memory or on disk as needed to keep memory usage safe.
    /// </summary>
    public abstract record ExtractedText
    {
        /// <summary>
        /// Protected so that only derived records can create instances; callers use FromFile or
        /// InMemory.
        /// </summary>
        protected ExtractedText()
        {
        }
        
        /// <summary>
        /// Only the path is kept; the file is not read or checked at this point.
        /// </summary>
        public static ExtractedText FromFile(string path)
        {
            return new ExtractedTextOnDisk(path);
        }

        public static ExtractedText InMemory(string contents)
        {
            return new ExtractedTextInMemory(contents);
        }
    }
    
    public sealed record ExtractedTextOnDisk(string Path) : ExtractedText;
    public sealed record ExtractedTextInMemory(string Contents) : ExtractedText;
}
