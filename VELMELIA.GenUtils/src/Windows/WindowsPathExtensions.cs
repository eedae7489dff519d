using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace VELMELIA.GenUtils.Windows
{
    public static class WindowsPathExtensions
    {
        /// <summary>
        /// True for a UNC path (\\server\share) or a path on a mapped network drive.
        /// </summary>
        public static bool IsNetworkPath(this string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            if (path.StartsWith(@"\\"))
            {
                return true;
            }

            if (path.Length >= 2 && path[1] == ':')
            {
                try
                {
                    return new DriveInfo(path.Substring(0, 1)).DriveType == DriveType.Network;
                }
                catch (System.Exception)
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// True when the path is not rooted in a drive or share (e.g. "sub\file.txt" or
        /// ".\file.txt").
        /// </summary>
        public static bool IsRelativePath(this string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            var rooted = path.StartsWith(@"\\") || path.StartsWith("/") || path.StartsWith(@"\") || (path.Length >= 2 && path[1] == ':');
            return !rooted;
        }

        /// <summary>
        /// Turns a path on a mapped network drive into its \\server\share form (Windows API
        /// WNetGetConnection); any other path comes back unchanged.
        /// </summary>
        public static string ToUNCPath(this string path)
        {
            if (string.IsNullOrEmpty(path) || path.StartsWith(@"\\") || path.Length < 2 || path[1] != ':')
            {
                return path;
            }

            var remoteName = new StringBuilder(1024);
            int length = remoteName.Capacity;
            if (WNetGetConnection(path.Substring(0, 2), remoteName, ref length) != 0)
            {
                return path;
            }

            return remoteName.ToString().TrimEnd('\\') + path.Substring(2);
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);
    }
}
