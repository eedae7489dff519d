/*
 * Names the decryptor chosen for an item; None is 0 and the others run sequentially from 1 to 8.
 */
namespace IXVARO.Dps
{
    public enum Decryptors
    {
        None = 0,
        PdfDecryptor = 1,
        WordDecryptor = 2,
        ExcelDecryptor = 3,
        PowerPointDecryptor = 4,
        OpenXmlDecryptor = 5,
        WordOpenXmlDecryptor = 6,
        ExcelOpenXmlDecryptor = 7,
        PowerPointOpenXmlDecryptor = 8
    }
}
