/*
 * Shared UTF-8 constants: a byte-order-mark string and Windows code page 65001.
 */
namespace IxvaroOcrServer.Extentions
{
    public static class Constants
    {
        public const string BOM_UTF8 = "\xEF\xBB\xBF";
        public const long CP_UTF8 = 65001;
    }
}
