/*
 * Copies the file count and page count from an ImageFileCountResults into an immutable response
 * record.
 */
using DiscoveryPortal.LoadFile;

namespace DiscoveryPortal.Api.LoadFiles.Responses;

public sealed record GetImageFilesCountsResponse(int ImageFileCount, long ImageFilePageCount)
{
    public static GetImageFilesCountsResponse Create(ImageFileCountResults result) =>
        new GetImageFilesCountsResponse(result.ImageFileCount, result.ImageFilePageCount);
}
