/*
 * Lists image output formats, with explicit values from Default at zero through TiffBinary at
 * seven.
 */
namespace DiscoveryPortal.Ixvaro
{
    public enum ImagesOutputFormat
    {
        Default = 0,
        Jpeg = 1,
        Pcx = 2,
        Pdf = 3,
        PdfImageOnly = 4,
        Png = 5,
        Tiff = 6,
        TiffBinary = 7,
    }
}
