using System;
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

        public static void Copy(string sourceFileName, string destFileName, bool overwrite) => File.Copy(sourceFileName, destFileName, overwrite);

        public static bool Exists(string fileName) => !string.IsNullOrEmpty(fileName) && File.Exists(fileName);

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
        public static long GetFileSize(string fileName, byte[] buffer = null) => buffer?.Length ?? new FileInfo(fileName).Length;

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

        public static byte[] ReadAllBytes(string fileName) => File.ReadAllBytes(fileName);

        public static void RemoveReadOnlyAttribute(this string fileName)
        {
            var attributes = File.GetAttributes(fileName);
            if (attributes.HasFlag(FileAttributes.ReadOnly))
            {
                File.SetAttributes(fileName, attributes & ~FileAttributes.ReadOnly);
            }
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
        public static string ToSafeWindowsFileName(this string fileName, string replacement)
        {
            if (fileName == null)
            {
                return null;
            }

            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return string.Concat(fileName.Select(c => invalid.Contains(c) || c < ' ' ? replacement : c.ToString()));
        }

        /// <summary>
        /// Each \-separated segment made a safe Windows file name (bad characters become '_').
        /// </summary>
        public static string ToSafeWindowsPath(this string path)
            => path == null ? null : string.Join("\\", path.Split('\\').Select(segment => segment.ToSafeWindowsFileName("_")));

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
