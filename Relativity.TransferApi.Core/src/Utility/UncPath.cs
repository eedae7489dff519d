/*
 * Parses and checks UNC paths. It strips the extended-length marker so "\\?\UNC\server\share"
 * becomes "\\server\share", then lets System.Uri judge whether the path is UNC and how many
 * segments it has.
 */
using System;

namespace Relativity.TransferApi.Core.Utility
{
    internal static class UncPath
    {
        private const string _UNC_PREFIX = @"\?\UNC";

        /// <summary>
        /// For "\\server\share" or "\\server\share\", the Uri has two segments and "share" is
        /// returned. "\\server\share\dir" has three segments and throws.
        /// </summary>
        public static string ExtractTopLevelLocationName(string path)
        {
            string realUncPath = path.Replace(_UNC_PREFIX, string.Empty);
            // Called only for its exception. The bool result is ignored because true is the only
            // value that can come back.
            IsUnc(realUncPath, true);
            var uncUri = new Uri(realUncPath);
            if (uncUri.Segments.Length != 2)
            {
                throw new ArgumentException($"{path} does not point to the top level resource in UNC share.");
            }
            
            return uncUri.AbsolutePath.Trim('/', '\\');
        }

        /// <summary>
        /// Needs at least a server and a share. "\\server" alone has one segment and fails. The
        /// flag picks between returning false and throwing ArgumentException, but the Uri
        /// constructor can throw UriFormatException for unparseable input either way.
        /// </summary>
        public static bool IsUnc(string path, bool throwException)
        {
            var uri = new Uri(path.Replace(_UNC_PREFIX, string.Empty));
            if (!uri.IsUnc)
            {
                if (!throwException)
                {
                    return false;
                }
                
                throw new ArgumentException($"{path} is not a valid UNC path.");
            }

            if (uri.Segments.Length < 2)
            {
                if (!throwException)
                {
                    return false;
                }
                
                throw new ArgumentException($"{path} is not a valid UNC path.");
            }

            return true;
        }
    }
}
