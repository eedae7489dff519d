/*
 * Extracts document content from either a file path or a byte buffer, offered as three overload
 * pairs: write only to an output file, fill a DpsDocument, or fill the document and also write the
 * file.
 */
namespace IXVARO.Dps.Content
{
    /// <summary>
    /// A provider of document content extraction for a DpsDocument
    /// </summary>
    public interface IContentProvider
    {
        int MaxContentBuffer { get; set; }
        bool IncludeMetadata { get; set; }
        void FromFile(string inputFile, string outputFile);
        void FromBuffer(byte[] inputBuffer, string outputFile);
        

        void FromFile(DpsDocument item, string inputFile);
        void FromBuffer(DpsDocument item, byte[] inputBuffer);


        void FromFile(DpsDocument item, string inputFile, string outputFile);
        void FromBuffer(DpsDocument item, byte[] inputBuffer, string outputFile);
    }
}
