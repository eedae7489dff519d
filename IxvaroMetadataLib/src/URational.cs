/*
 * Decodes an unsigned fraction from eight bytes, numerator first. BitConverter reads each
 * four-byte half in the machine's byte order. The fraction is shown as a rounded double or as
 * "num/denom" text.
 */
using System;

namespace IxvaroMetadataLib
{
    internal class URational
    {
        #region Elements

        private UInt32 _num;
        private UInt32 _denom;

        #endregion

        #region Method

        public URational(byte[] bytes)
        {
            byte[] buf1 = new byte[4];
            byte[] buf2 = new byte[4];

            Array.Copy(bytes, 0, buf1, 0, 4);
            Array.Copy(bytes, 4, buf2, 0, 4);

            _num = BitConverter.ToUInt32(buf1, 0);
            _denom = BitConverter.ToUInt32(buf2, 0);
        }

        public double ToDouble()
        {
            // The division is done in double, so 3/4 gives 0.75, and a zero denominator yields
            // Infinity or NaN instead of throwing an exception.
            return Math.Round(Convert.ToDouble(_num) / Convert.ToDouble(_denom),2);
        }

        public override string ToString()
        {
            return this.ToString("/");
        }

        public string ToString(string separator)
        {
            return _num.ToString() + separator + _denom.ToString();
        }

        #endregion
    }
}
