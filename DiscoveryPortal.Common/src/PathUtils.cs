using System;
using System.IO;
using System.Linq;

namespace DiscoveryPortal.Common
{
    /// <summary>
    /// Path string helpers of the portal, next to <see cref="FilePath"/>, <see cref="DirectoryPath"/>
    /// and <see cref="FileUtils"/>.
    /// </summary>
    public static class PathUtils
    {
        public static string Combine(params string[] paths) => Path.Combine(paths);

        /// <summary>
        /// The directory that holds the given file.
        /// </summary>
        public static DirectoryPath GetDirectory(string file) => new DirectoryPath(GetDirectoryName(file));

        public static string GetDirectoryName(string path) => Path.GetDirectoryName(path);

        public static string GetExtension(string path) => Path.GetExtension(path);

        public static string GetFileName(string path) => Path.GetFileName(path);

        /// <summary>
        /// The size in bytes of the file, read long-path safe.
        /// </summary>
        public static long GetFileSize(string file) => new FileInfo(FileUtils.MakeSafePath(file)).Length;

        /// <summary>
        /// The path of <paramref name="path"/> relative to the directory <paramref name="relativeTo"/>,
        /// comparing path segments with <paramref name="comparisonType"/>; "." when both are the same,
        /// and <paramref name="path"/> itself when the two have different roots.
        /// </summary>
        public static string GetRelativePath(string relativeTo, string path, StringComparison comparisonType)
        {
            var fromFull = Path.GetFullPath(relativeTo);
            var toFull = Path.GetFullPath(path);
            if (!string.Equals(Path.GetPathRoot(fromFull), Path.GetPathRoot(toFull), comparisonType))
            {
                return path;
            }

            var separators = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            var fromParts = fromFull.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            var toParts = toFull.Split(separators, StringSplitOptions.RemoveEmptyEntries);

            int common = 0;
            while (common < fromParts.Length && common < toParts.Length
                   && string.Equals(fromParts[common], toParts[common], comparisonType))
            {
                common++;
            }

            var segments = Enumerable.Repeat("..", fromParts.Length - common).Concat(toParts.Skip(common)).ToArray();
            return segments.Length == 0 ? "." : string.Join(Path.DirectorySeparatorChar.ToString(), segments);
        }

        /// <summary>
        /// Replaces each character that is not allowed in a file name with <paramref name="replacement"/>.
        /// </summary>
        public static string ReplaceInvalidFilenameChars(string fileName, string replacement)
        {
            var invalid = Path.GetInvalidFileNameChars();
            return string.Concat(fileName.Select(c => invalid.Contains(c) ? replacement : c.ToString()));
        }
    }
}
