using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace IXVARO.Eda
{
    /// <summary>
    /// Text and path helpers the engine calls in extension form and no referenced library holds.
    /// They sit in the IXVARO.Eda namespace so that they are found before any imported namespace.
    /// </summary>
    internal static class StringPathExtensions
    {
        private const string LongPathPrefix = @"\\?\";
        private const string LongUncPathPrefix = @"\\?\UNC\";

        /// <summary>
        /// Replaces every occurrence of oldValue, compared the way comparison says.
        /// </summary>
        public static string Replace(this string text, string oldValue, string newValue, StringComparison comparison)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(oldValue))
                return text;
            var result = new StringBuilder();
            int start = 0, index;
            while ((index = text.IndexOf(oldValue, start, comparison)) >= 0)
            {
                result.Append(text, start, index - start).Append(newValue);
                start = index + oldValue.Length;
            }
            return result.Append(text, start, text.Length - start).ToString();
        }

        /// <summary>
        /// The path without its \\?\ (or \\?\UNC\) long-path prefix.
        /// </summary>
        public static string RemoveLongPath(this string path)
        {
            if (path == null)
                return null;
            if (path.StartsWith(LongUncPathPrefix, StringComparison.Ordinal))
                return @"\\" + path.Substring(LongUncPathPrefix.Length);
            return path.StartsWith(LongPathPrefix, StringComparison.Ordinal) ? path.Substring(LongPathPrefix.Length) : path;
        }

        /// <summary>
        /// A connection string with its password value masked, for logging.
        /// </summary>
        public static string RemovePassword(this string connectionString)
            => connectionString == null ? null : Regex.Replace(connectionString, @"((?:Password|Pwd)\s*=\s*)(""[^""]*""|'[^']*'|[^;]*)", "$1********", RegexOptions.IgnoreCase);

        /// <summary>
        /// The file name cut to at most maxLength characters before its extension.
        /// </summary>
        public static string ShortenFileName(this string fileName, int maxLength)
        {
            if (string.IsNullOrEmpty(fileName))
                return fileName;
            var extension = Path.GetExtension(fileName);
            var name = fileName.Substring(0, fileName.Length - extension.Length);
            return name.Length <= maxLength ? fileName : name.Substring(0, maxLength) + extension;
        }

        /// <summary>
        /// The path cut to at most windowsPathLength characters: leading folders are collapsed into
        /// one elipsis part, the first folder and the last part are kept. includeRoot keeps the
        /// drive or (when isNetworkRelative) the \\server\share; standardizeCase lower-cases the
        /// folders so that the same folder always gives the same text.
        /// </summary>
        public static string ToShortenedFilePath(this string path, bool includeRoot, bool isNetworkRelative, bool standardizeCase, string elipsis, int windowsPathLength = 260)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            const string separator = "\\";
            var parts = path.RemoveLongPath().Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var root = string.Empty;
            if (isNetworkRelative && path.StartsWith(@"\\", StringComparison.Ordinal) && parts.Count >= 2)
            {
                root = @"\\" + parts[0] + separator + parts[1];
                parts.RemoveRange(0, 2);
            }
            else if (parts.Count > 0 && parts[0].Length == 2 && parts[0][1] == ':')
            {
                root = parts[0];
                parts.RemoveAt(0);
            }
            if (standardizeCase)
                for (var i = 0; i < parts.Count - 1; i++)
                    parts[i] = parts[i].ToLower(CultureInfo.InvariantCulture);

            var prefix = includeRoot && root.Length > 0 ? root + separator : string.Empty;
            string Join(IEnumerable<string> p) => prefix + string.Join(separator, p);
            var result = Join(parts);
            if (result.Length <= windowsPathLength || parts.Count < 3)
                return result;
            // drop folders after the first until the rest fits, marking the gap once
            var kept = new List<string>(parts);
            while (kept.Count > 3 && Join(kept).Length > windowsPathLength)
                kept.RemoveAt(1);
            if (kept.Count > 1 && kept[1] != elipsis)
                kept[1] = elipsis;
            return Join(kept);
        }
    }
}
