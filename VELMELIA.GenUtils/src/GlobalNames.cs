/*
 * Shared, read-only name strings the program can reference from one place.
 */
namespace VELMELIA.GenUtils
{
    public static class GlobalNames
    {
        public static readonly string CompanyName = "PriviDor";
        public static readonly string IXVAROProductName = "IXVARO";
    }
}
