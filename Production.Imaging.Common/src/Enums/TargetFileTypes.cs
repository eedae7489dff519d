/*
 * Output formats; BuildFullPath uses the member name itself as the extension, e.g. "report.Pdf".
 */
namespace Production.Imaging.Common.Enums
{
    public enum TargetFileTypes
    {
        Tif,
        Pdf,
        Txt,
        Jpeg
    }
}
