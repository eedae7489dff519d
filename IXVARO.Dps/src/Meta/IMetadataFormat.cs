namespace IXVARO.Dps.Meta
{
    /// <summary>
    /// Defines the requirements of an Metadata Process (Tika, etc) that is used to get document metadata from a DpsDocument
    /// </summary>
    public interface IMetadataFormat
    {
        /// <summary>
        /// Gets the metadata of the document
        /// </summary>
        void ExtractMetadata(DpsDocument target, MetadataFlags metadataFlag, byte[] buffer=null);
    }
}
