/*
 * Identifies OCR engines by distinct powers of two, starting at 2.
 */
namespace IXVARO.Dps.Content
{
    public enum OcrEngines
    {
        Expervision = 2,
        Abbyy = 4,
        Vintasoft = 8,
        Intsig = 16,
        HP = 32
    }
}
