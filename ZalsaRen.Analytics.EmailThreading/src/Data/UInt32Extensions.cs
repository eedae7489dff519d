/*
 * Counts set bits by clearing the lowest one bit on each loop; for 11 (binary 1011) it loops three
 * times and returns 3.
 */
namespace ZalsaRen.Analytics.EmailThreading.Data
{
    internal static class UInt32Extensions
    {
        internal static int HammingWeight(this uint val)
        {
            int retVal = 0;
            while (val != 0)
            {
                // Zeroes the least significant one bit
                val &= (val - 1);
                retVal++;
            }
            return retVal;
        }
    }
}
