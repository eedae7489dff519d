/*
 * Recognizes a UFDR container as an archive that the 7-Zip library can open and that holds an
 * entry named report.xml, compared ignoring case. The path overload opens the file or buffer and
 * disposes the stream afterward.
 */
using VELMELIA.GenUtils.Windows;
using IXVARO.SevenZipUtils.SevenZipLib;
using System;
using System.IO;
using System.Linq;

namespace IXVARO.FileIdentification.Verifiers.FormatHelpers
{
    static class UfdrHelper
    {
        #region Public methods
        public static bool IsUfdr(Stream stream)
        {
            // A null or unreadable stream returns false, and so does any failure to open or list
            // the archive; none of these throws.
            if (stream == null || !stream.CanRead)
            {
                return false;
            }
            try
            {
                using (SevenZipArchive archive = new SevenZipArchive())
                {
                    archive.Open(stream, "");
                    return archive.Entries.Any(e => e.FileName.Equals("report.xml", StringComparison.OrdinalIgnoreCase));
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsUfdr(string fileName, byte[] buffer = null)
        {
            using (Stream stream = fileName.OpenRead(buffer))
            {
                return IsUfdr(stream);
            }
        }
        #endregion
    }
}
