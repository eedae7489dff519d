using System;
using System.IO;

namespace VELMELIA.GenUtils.Windows
{
    public static class PathUtils
    {
        /// <summary>
        /// Tries to create and delete a file in the folder; false when that fails.
        /// </summary>
        public static bool CanWrite(string directory)
        {
            try
            {
                var probe = Path.Combine(directory, Guid.NewGuid().ToString("N") + ".tmp");
                using (new FileStream(probe, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
                {
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The user's temp folder, or a sub folder of it (created when missing).
        /// </summary>
        public static string GetTempPath(string subFolder = null)
        {
            if (string.IsNullOrEmpty(subFolder))
            {
                return Path.GetTempPath();
            }

            var path = Path.Combine(Path.GetTempPath(), subFolder);
            Directory.CreateDirectory(path);
            return path;
        }

        public static bool PathIsDirectory(string path) => !string.IsNullOrEmpty(path) && Directory.Exists(path);
    }
}
