namespace ValmeNix.Common
{
    /// <summary>
    /// Turns a byte count into the text the upload summary shows, in the largest unit (1024 based)
    /// that keeps the value at one or more, with two decimals, e.g. 1536 gives "1.50 KB".
    /// </summary>
    public static class clsBytesToString
    {
        private static readonly string[] units = { "bytes", "KB", "MB", "GB", "TB", "PB" };

        public static string bytesToString(double bytes)
        {
            int unit = 0;
            double value = bytes;
            while (System.Math.Abs(value) >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return string.Format("{0:0.00} {1}", value, units[unit]);
        }
    }
}
