/*
 * Native, text and image file counts plus the image page count.
 */
namespace DiscoveryPortal.LoadFile
{
    public record ProcessedFilesCountsResult(int NativeFileCount, int TextFileCount, int ImageFileCount, long ImageFilePageCount);
}
