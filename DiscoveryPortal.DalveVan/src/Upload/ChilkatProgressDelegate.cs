/*
 * Internal callback signature passing upload statistics for progress reporting.
 */
namespace DiscoveryPortal.DalveVan.Upload;

internal delegate void ChilkatProgressDelegate(ChilkatUploadStatistics stats);
