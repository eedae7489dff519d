/*
 * Checks symbolic links on Linux paths: one test tells whether a path is a link to a directory,
 * the other whether following a link would lead back into itself.
 */
using System;
using System.IO;
using Relativity.TransferApi.Core.Enumeration.Native;
using System.Linq;

namespace Relativity.TransferApi.Core.Enumeration.Helpers
{
	internal static class LinuxSymlinkHelper
    {
        public static bool IsSymbolicDirectoryLink(string path)
        {
            var fileInfo = new FileInfo(path);
            return LinuxNativeMethodHelpers.IsSymbolicLink(fileInfo) && LinuxNativeMethodHelpers.IsDirectory(fileInfo);
        }

        public static bool IsPathSymlinkDeadLoop(string path)
        {
            string fullPath = Path.GetFullPath(path);
            string symlinkTarget = LinuxNativeMethodHelpers.GetSymlinkTarget(new FileInfo(path));
            // Example: a link /data/a/loop that resolves to /data/a gives
            // "/data/a/loop".StartsWith("/data/a/"), so it is a loop; the appended separator keeps
            // a target /data/a from matching /data/ab.
            return fullPath.StartsWith(AppendDirectorySeparator(symlinkTarget), StringComparison.Ordinal);
        }

        private static string AppendDirectorySeparator(string path)
        {
            var lastChar = path.Last();
            if (Path.DirectorySeparatorChar != lastChar && Path.AltDirectorySeparatorChar != lastChar)
            {
                path += Path.DirectorySeparatorChar;
            }
            return path;
        }
    }
}
