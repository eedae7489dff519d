/*
 * Records one page's number and file name for an imaging item.
 */
namespace ImagingData;

public sealed class ImagingPage
{
    public int Id { get; init; }

    public int ImagingItemId { get; init; }

    public int Page { get; set; }

    public string PageFilename { get; set; }
}
