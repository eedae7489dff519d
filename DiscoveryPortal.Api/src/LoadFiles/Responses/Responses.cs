/*
 * Immutable response records for load-file processing: one copies processed file counts from the
 * LoadFile result, the other reports a saved field mapping file.
 */
using DiscoveryPortal.LoadFile;

namespace DiscoveryPortal.Api.LoadFiles.Responses
{
    public sealed record GetProcessedFilesCountsResponse(
        int NativeFileCount,
        int TextFileCount,
        int ImageFileCount,
        long ImageFilePageCount)
    {
        public static GetProcessedFilesCountsResponse Create(ProcessedFilesCountsResult result)
        {
            return new GetProcessedFilesCountsResponse(
                result.NativeFileCount,
                result.TextFileCount,
                result.ImageFileCount,
                result.ImageFilePageCount);
        }
    }

    public record SaveFieldMappingsResponse()
    {
        public string FieldMappingsFilePath { get; init; }
        public long FileSize { get; init; }
        /// <summary>
        /// True only when a path is present and FileSize is above zero; a zero-byte file reports
        /// failure.
        /// </summary>
        public bool Success => !string.IsNullOrEmpty(FieldMappingsFilePath) && FileSize > 0;
    }
}
