/*
 * Three per-kind file totals, for image, native and text files, each defaulting to zero.
 */
namespace DiscoveryPortal.Api.Jobs.IxvaroToRelativity;

internal sealed class FileCountsResponse
{
    public int ImageFileCount { get; init; }

    public int NativeFileCount { get; init; }

    public int TextFileCount { get; init; }
}
