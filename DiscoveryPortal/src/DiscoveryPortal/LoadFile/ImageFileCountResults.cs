/*
 * Immutable image file and page counts, both defaulting to zero.
 */
namespace DiscoveryPortal.LoadFile
{
    public sealed record ImageFileCountResults(int ImageFileCount = 0, long ImageFilePageCount = 0);
}
