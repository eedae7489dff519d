/*
 * Compares the four leading bytes of a stream with the zip signature value. The path overload
 * opens the file or the given buffer and disposes it afterward.
 */
using System;
using System.IO;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.FileIdentification.Verifiers.FormatHelpers
{
    static class ZipHelper
    {
        #region Public methods
        public static bool IsZip(Stream stream)
        {
            if (stream != null)
            {
                // The stream is rewound first, so it must support seeking; a stream shorter than
                // four bytes returns false.
                stream.Seek(0, SeekOrigin.Begin);
                if (stream.Length >= 4)
                {
                    byte[] magic = new byte[4];
                    stream.Read(magic, 0, 4);
                    int sflag = BitConverter.ToInt32(magic, 0);
                    return sflag == 0x04034b50;
                }
            }
            return false;
        }

        public static bool IsZip(string fileName, byte[] buffer = null)
        {
            using (Stream stream = fileName.OpenRead(buffer))
            {
                return IsZip(stream);
            }
        }
        #endregion
    }
}
