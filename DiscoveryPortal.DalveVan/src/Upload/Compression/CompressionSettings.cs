namespace DiscoveryPortal.DalveVan.Upload.Compression
{
    /// <summary>
    /// Parameters controlling how files are compressed before upload.
    /// </summary>
    public sealed record CompressionSettings(long PartitionThreshold, bool DeleteSourceFiles = false)
    {
    }
}
