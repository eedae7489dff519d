using DiscoveryPortal.Common;

namespace DiscoveryPortal.DalveVan.Upload.Compression
{
    /// <param name="UncompressedSize">The number of bytes needed to store a file (e.g. 507136)</param>
    /// <param name="CompressedSize">The actual amount of physical disk space required to store a file (e.g. 368398)</param>
    internal sealed record CompressedFile(FilePath File, long UncompressedSize, long CompressedSize)
    {
    }
}
