using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace VELMELIA.GenUtils.Windows
{
    /// <summary>
    /// File name and file access helpers; callers pass either a path or a buffer already holding
    /// the file's bytes.
    /// </summary>
    public static class FileExtensions
    {
        /// <summary>
        /// Windows MAX_PATH: longer paths need the \\?\ form on .NET Framework.
        /// </summary>
        private const int MaxPath = 260;

        private const string LongPathPrefix = @"\\?\";
        private const string LongUncPathPrefix = @"\\?\UNC\";

        /// <summary>
        /// The path in the \\?\ (or \\?\UNC\) form that lifts MAX_PATH; a path already in that
        /// form, or a path off Windows, is returned as it is.
        /// </summary>
        public static string AddLongPath(this string path)
        {
            if (string.IsNullOrEmpty(path) || Path.DirectorySeparatorChar != '\\' || path.StartsWith(@"\\?\"))
                return path;
            return path.StartsWith(@"\\") ? @"\\?\UNC\" + path.Substring(2) : @"\\?\" + path;
        }

        public static void Copy(this string sourceFileName, string destFileName, bool overwrite) => File.Copy(sourceFileName, destFileName, overwrite);

        public static bool Exists(this string fileName) => !string.IsNullOrEmpty(fileName) && File.Exists(fileName);

        /// <summary>
        /// The extension with its dot, or an empty text when the name has none or is not a valid
        /// path.
        /// </summary>
        public static string GetFileExtensionSafe(this string fileName)
        {
            try
            {
                return Path.GetExtension(fileName) ?? string.Empty;
            }
            catch (ArgumentException)
            {
                var name = GetFileNameSafe(fileName);
                var dot = name.LastIndexOf('.');
                return dot >= 0 ? name.Substring(dot) : string.Empty;
            }
        }

        /// <summary>
        /// The extension with its dot when it is at most maxLength characters long (dot included),
        /// else an empty text: a longer "extension" is taken for part of the name.
        /// </summary>
        public static string GetFileExtensionSafe(this string fileName, int maxLength)
        {
            var extension = GetFileExtensionSafe(fileName);
            return extension.Length <= maxLength ? extension : string.Empty;
        }

        /// <summary>
        /// The part after the last \ or /, also for names that hold characters Path rejects.
        /// </summary>
        public static string GetFileNameSafe(this string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }

            var separator = fileName.LastIndexOfAny(new[] { '\\', '/' });
            return separator >= 0 ? fileName.Substring(separator + 1) : fileName;
        }

        /// <summary>
        /// The buffer's length when a buffer is given, else the file's length.
        /// </summary>
        public static long GetFileSize(this string fileName, byte[] buffer = null) => buffer?.Length ?? new FileInfo(fileName).Length;

        public static bool IsLongPath(this string fileName) => !string.IsNullOrEmpty(fileName) && fileName.Length >= MaxPath;

        /// <summary>
        /// A read-only stream over the buffer when one is given, else over the file.
        /// </summary>
        public static void Move(this string sourceFileName, string destFileName) => File.Move(sourceFileName, destFileName);

        public static Stream OpenRead(this string fileName, byte[] buffer = null, int bufferSize = 4096)
        {
            if (buffer != null)
            {
                return new MemoryStream(buffer, false);
            }

            return new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize);
        }

        public static byte[] ReadAllBytes(this string fileName) => File.ReadAllBytes(fileName);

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

        public static void RemoveReadOnlyAttribute(this string fileName)
        {
            var attributes = File.GetAttributes(fileName);
            if (attributes.HasFlag(FileAttributes.ReadOnly))
            {
                File.SetAttributes(fileName, attributes & ~FileAttributes.ReadOnly);
            }
        }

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
        /// The name without its last extension; the folder part is kept.
        /// </summary>
        public static string StripExtension(this string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            var extension = GetFileExtensionSafe(fileName);
            return extension.Length > 0 ? fileName.Substring(0, fileName.Length - extension.Length) : fileName;
        }

        /// <summary>
        /// Puts replacement in place of every character a Windows file name may not hold.
        /// </summary>
        public static string ToSafeWindowsFileName(this string fileName, string replacement = "_")
        {
            if (fileName == null)
            {
                return null;
            }

            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return string.Concat(fileName.Select(c => invalid.Contains(c) || c < ' ' ? replacement : c.ToString()));
        }

        /// <summary>
        /// Each \-separated segment made a safe Windows file name (bad characters become replacement).
        /// </summary>
        public static string ToSafeWindowsPath(this string path, string replacement = "_")
            => path == null ? null : string.Join("\\", path.Split('\\').Select(segment => segment.ToSafeWindowsFileName(replacement)));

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

        /// <summary>
        /// Deletes the file if it is there; a failure is swallowed and reported as false.
        /// </summary>
        public static bool TryDelete(this string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool TryRemoveReadOnlyAttribute(this string fileName)
        {
            try
            {
                RemoveReadOnlyAttribute(fileName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
