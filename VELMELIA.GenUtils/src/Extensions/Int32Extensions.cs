/*
 * Multiplies a megabyte count by 1,048,576 bytes; above 2047 the int result overflows.
 */
namespace VELMELIA.GenUtils.Extensions
{
    public static class Int32Extensions
    {
        private const int MB = 0x100000;

        public static int MegaBytesToBytes(this int i) => i * MB;
    }
}
