/*
 * Turns Windows paths into forms that may exceed 260 characters by adding the \\?\ prefix, or
 * \\?\UNC for paths that begin with a backslash; on other platforms paths pass through unchanged.
 */
using System;
using Relativity.TransferApi.Core.Utility;

namespace Relativity.TransferApi.Core.Enumeration.Helpers
{
	internal static class LongPathHelper
    {
        private const int _WINDOWS_MAX_PATH = 260;
        private const string _UNC_PATH_PREFIX = "\\";
        internal const string WINDOWS_LONG_LOCAL_PATH_PREFIX = @"\\?\";
        private const string _WINDOWS_LONG_REMOTE_PATH_PREFIX = @"\\?\UNC";

        public static string ToNativeFormat(string path)
        { 
            // The \* wildcard is added before the length test, so it counts toward the 260 limit.
            path += @"\*";
            if (path.Length < _WINDOWS_MAX_PATH)
            {
                return path;
            }

            return ToLongPath(path);
        }

        public static string ToLongPath(string path)
        {
            if (!CrossPlatform.Instance.IsWindows)
            {
                return path;
            }

            // Example: \\server\share becomes \\?\UNC\server\share because only the first
            // backslash is dropped; C:\data becomes \\?\C:\data.
            return IsRemotePath(path) ? _WINDOWS_LONG_REMOTE_PATH_PREFIX + path.Substring(1) : WINDOWS_LONG_LOCAL_PATH_PREFIX + path;
        }

        private static bool IsRemotePath(string path) 
            => path.StartsWith(_UNC_PATH_PREFIX, StringComparison.OrdinalIgnoreCase);

    }
}
