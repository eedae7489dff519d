using System;
using System.Collections.Generic;
using System.IO;

namespace IxvaroOcrServer.Extentions
{
    /// <summary>
    /// File helpers that never throw: they answer false instead, so callers can check the outcome
    /// (for example, whether a file is still there after a delete because it is held open).
    /// </summary>
    public static class ExtendedFile
    {
        /// <summary>
        /// True for an existing file or folder.
        /// </summary>
        public static bool Exists(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            path = path.RemoveLongPath();
            return File.Exists(path) || Directory.Exists(path);
        }

        /// <summary>
        /// Deletes the file; with force set, a read-only file is made writable first.
        /// </summary>
        public static bool Delete(string path, bool force)
        {
            try
            {
                path = path.RemoveLongPath();
                if (!File.Exists(path))
                {
                    return false;
                }
                if (force)
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                }
                File.Delete(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes every file in the list (forcing read-only ones); files that can't be deleted
        /// are left in place.
        /// </summary>
        public static void DeleteFiles(List<string> files)
        {
            if (files == null)
            {
                return;
            }
            foreach (string file in files)
            {
                Delete(file, true);
            }
        }
    }
}
