/*
 * Kinds of PDF page output; TargetFileOptions defaults to Rasterized.
 */
namespace Production.Imaging.Common.Enums
{
    public enum PdfImageTypes
    {
        Rasterized,
        Vector
    }
}
