/*
 * Lists six job update adapter kinds, each pairing source, destination or both with a transfer
 * kind.
 */
namespace CallaRo.Azure.Transfer.Tapi;

internal enum JobUpdateAdapterType
{
    DestinationForUpload,
    SourceForDownloadDirectory,
    SourceForDownloadFile,
    SourceAndDestinationForUpload,
    SourceAndDestinationForDownloadDirectory,
    SourceAndDestinationForDownloadFile
}
