/*
 * TIFF output settings: color space, compression, fill order, byte order and multi-page output.
 */
namespace OILink.API
{
    public interface ITiffOptions
    {
        long ColorSpace { get; set; }

        long Compression { get; set; }

        long FillOrder { get; set; }

        int ByteOrder { get; set; }

        bool MultiPage { get; set; }
    }
}
