/*
 * Declares the two ways a reader is fed, a file path or an in-memory byte buffer, each with
 * property flags.
 */
namespace IxvaroMetadataLib
{
    internal interface IMetadataReader
    {
        DocumentProperties GetDocumentPropertiesFromFile(string filename, PropertyFlags flag);
        DocumentProperties GetDocumentPropertiesFromStream(byte[] buffer, PropertyFlags flag);
    }
}
