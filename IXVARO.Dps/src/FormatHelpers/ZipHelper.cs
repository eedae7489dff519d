/*
 * Tests whether a file or stream begins with the ZIP signature constant, read as a four-byte
 * Int32.
 */
using System.IO;

using VELMELIA.GenUtils.Windows;

namespace IXVARO.Dps.FormatHelpers
{
    public static class ZipHelper
    {
        /// <summary>
        /// The file is opened with the given buffer and closed after the check.
        /// </summary>
        public static bool IsZip(string fileName, byte[] buffer = null)
        {
            using (var stream = FileExtensions.OpenRead(fileName, buffer, 8096))
            {
                return IsZip(stream);
            }
        }

        /// <summary>
        /// Rewinds to the start, so the stream must support seeking. Null input or fewer than four
        /// bytes gives false, and the position is left after the bytes read.
        /// </summary>
        public static bool IsZip(Stream stream)
        {
            if (stream == null)
                return false;

            stream.Seek(0, SeekOrigin.Begin);

            if (stream.Length >= 4)
            {
                byte[] buffer = new byte[4];

                stream.Read(buffer, 0, 4);
                if (System.BitConverter.ToInt32(buffer, 0) == 0x04034b50)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }
    }
}
