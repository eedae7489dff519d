/*
 * Resolves a Linux path to an absolute form. Blank input is returned unchanged. Paths that start
 * with "~" or contain "$HOME" get the user profile directory substituted, and all other paths are
 * resolved through FileInfo.FullName.
 */
using System;
using System.IO;

namespace Relativity.DataTransfer.Nodes.PathConversion
{
    internal sealed class LinuxCanonicalFormConverter : ICanonicalFormConverter
    {
        public string Convert(string path)
        {
            return string.IsNullOrWhiteSpace(path) ? path : HasHome(path) ? ResolveHomePath(path) : ResolvePathByFramework(path);
        }

        private static bool HasHome(string path)
        {
            return path.StartsWith("~") || path.Contains("$HOME");
        }

        private static string ResolveHomePath(string path)
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string result = path.Replace("$HOME", home);

            // Only "~" alone or a leading "~/" is expanded. With home "/home/u", "~/data" becomes
            // "/home/u/data", while "~other" is left as is apart from trailing whitespace.
            if (result == "~" || result.StartsWith("~/"))
            {
                result = home + result.Substring(1);
            }

            return result.TrimEnd();
        }

        /// <summary>
        /// FileInfo.FullName resolves relative paths against the current working directory.
        /// </summary>
        private static string ResolvePathByFramework(string path)
        {
            var fileInfo = new FileInfo(path);
            return fileInfo.FullName;
        }
    }
}
