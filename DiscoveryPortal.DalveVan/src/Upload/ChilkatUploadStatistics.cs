/*
 * Immutable pair of a sent byte count and a send rate.
 */
namespace DiscoveryPortal.DalveVan.Upload;

internal record ChilkatUploadStatistics(long BytesUploaded, long BytesPerSecond);
