/*
 * String helpers for backslash-style paths. They add or trim a trailing backslash, join two parts,
 * take the directory part, resolve a path against a base directory, check qualification and
 * invalid characters, and rewrite one path relative to another. Most of them return null or an
 * empty string for null input rather than throwing. IsPathFullyQualified relies on the private
 * separator and drive-letter checks, and LastDirectoryName builds on StripBackslash and
 * ToSafeWindowsPath.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;

namespace VELMELIA.GenUtils.Extensions
{
    public static class PathExtensions
    {
        public static string AddBackslash(this string s)
        {
            if (s == null) return s;
            return !s.EndsWith("\\") ? s + "\\" : s;
        }

        public static string CombinePathSafe(this string input1, string input2)
        {
            // A blank side yields the other side unchanged; e.g. ("C:\a", " ") returns "C:\a", and
            // (null, null) returns "".
            if (string.IsNullOrWhiteSpace(input2)) return input1 ?? "";
            if (string.IsNullOrWhiteSpace(input1)) return input2 ?? "";
            input1 = input1 ?? "";
            input2 = input2 ?? "";
            // Example: ("C:\a\", "\b") is reduced to "C:\a" and "b", producing "C:\a\b".
            if (input2.StartsWith(@"\")) input2 = input2.TrimStart('\\');
            return $@"{input1.StripBackslash()}\{input2}";
        }

        public static string GetDirectoryNameSafe(this string s)
        {
            if (s == null)
            {
                return s;
            }

            // The search stops at a '?' so that slashes in a query part are ignored; e.g.
            // "a/b?c/d" gives n=3, the last '/' before it is at 1, and the result is "a".
            var n = s.IndexOf("?");
            if (n == -1) n = s.Length - 1;

            // Backslash takes priority: slashes are searched only when there is no backslash at or
            // before n.
            var directorySeparatorIndex = s.LastIndexOf(@"\", n);
            if (directorySeparatorIndex == -1)
            {
                directorySeparatorIndex = s.LastIndexOf(@"/", n);
                if (directorySeparatorIndex == -1)
                {
                    return string.Empty;
                }
            }
            // A separator at index 0 returns the text after it, e.g. "\file" gives "file".
            if (directorySeparatorIndex == 0 && s.Length > 0)
            {
                return s.Substring(1);
            }

            return s.Substring(0, directorySeparatorIndex);
        }

        public static string GetFullPath(this string s, string fromPath)
        {
            if (Path.IsPathRooted(s)) return s;
            // Environment.CurrentDirectory is process-wide, so other threads see fromPath until
            // the finally block restores the old value.
            var oldDirectory = Environment.CurrentDirectory;
            try
            {
                Environment.CurrentDirectory = fromPath;
                // A null or empty s resolves to fromPath itself.
                if (s == null || s.Length == 0) s = ".";
                return Path.GetFullPath(s);
            }
            finally
            {
                Environment.CurrentDirectory = oldDirectory;
            }
        }

        public static bool IsPathFullyQualified(this string path)
        {
            if (path == null) return false;
            return !path.IsPathPartiallyQualified();
        }

        public static bool IsSafeWindowsPath(this string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return false;
            if (s.IndexOfAny(Path.GetInvalidPathChars()) > -1) return false;
            if (s.IndexOf('*') > -1) return false;
            if (s.IndexOf('?') > -1) return false;
            // A colon is allowed only at index 0 or 1, as in a drive letter "C:"; any later colon
            // rejects the path.
            if (s.Length > 2 && s.IndexOf(':', 2) > -1) return false;
            return true;
        }

        public static string LastDirectoryName(this string s)
        {
            var stripped = s.StripBackslash();
            // When the path has a backslash, its last segment is returned as is; a single-segment
            // name instead has its invalid path characters, and any colon from index 3 on,
            // removed. Example: "C:\a\b\" becomes "C:\a\b" and then "b".
            return stripped.Contains('\\') ? stripped.Split('\\').Last() : stripped.ToSafeWindowsPath("");
        }

        public static string StripBackslash(this string s)
        {
            if (s == null) return s;
            return s.TrimEnd('\\');
        }

        public static string ToRelativePath(this string inputPath, string relativeTo)
        {
            if (relativeTo == null)
                return inputPath;

            if (inputPath == null)
                return inputPath;

            // Two rooted paths on different roots (compared case-insensitively, e.g. "C:\" and
            // "D:\") have no relative form, so inputPath comes back unchanged.
            if (Path.IsPathRooted(relativeTo) && Path.IsPathRooted(inputPath) &&
                string.Compare(Path.GetPathRoot(relativeTo), Path.GetPathRoot(inputPath), true) != 0)
            {
                return inputPath;
            }

            var result = new StringCollection();

            // The split uses only Path.DirectorySeparatorChar, so alternate separators stay inside
            // a segment.
            var relativeToParts = relativeTo.Split(new[] { Path.DirectorySeparatorChar });
            var inputPathParts = inputPath.Split(new[] { Path.DirectorySeparatorChar });

            int minPathLength = Math.Min(relativeToParts.Length, inputPathParts.Length);

            int lastCommonRoot = -1;
            int index;

            //find common root
            for (index = 0; index < minPathLength; index++)
            {
                // Segments are compared case-insensitively; lastCommonRoot ends at the index of
                // the last leading segment both paths share.
                if (string.Compare(relativeToParts[index], inputPathParts[index], true) != 0)
                    break;

                lastCommonRoot = index;
            }

            // With no shared first segment there is no relative form, so the input is returned.
            if (lastCommonRoot == -1)
                return inputPath;

            for (index = lastCommonRoot + 1; index < relativeToParts.Length; index++)
            {
                // Empty parts, such as those left by a trailing separator, add no "..".
                if (relativeToParts[index].Length > 0)
                    result.Add("..");
            }

            for (index = lastCommonRoot + 1; index < inputPathParts.Length; index++)
            {
                result.Add(inputPathParts[index]);
            }

            string[] resultArray = new string[result.Count];
            result.CopyTo(resultArray, 0);

            // Example: relativeTo "C:\a\b" and input "C:\a\c\d.txt" share up to "a", add one ".."
            // for "b", then "c" and "d.txt", giving "..\c\d.txt"; identical paths give "".
            return string.Join(Path.DirectorySeparatorChar.ToString(), resultArray);
        }

        private static bool IsDirectorySeparator(char separator)
        {
            return separator == Path.DirectorySeparatorChar || separator == Path.AltDirectorySeparatorChar;
        }

        private static bool IsPathPartiallyQualified(this string path)
        {
            if (path.Length < 2)
            {
                return true;
            }
            if (IsDirectorySeparator(path[0]))
            {
                // A leading separator is fully qualified only when a second separator or '?'
                // follows, as in "\\server"; "\dir" depends on the current drive and counts as
                // partial.
                return path[1] != '?' && !IsDirectorySeparator(path[1]);
            }
            // Otherwise the path must start with a letter, the volume separator and a separator,
            // e.g. "C:\x"; "C:x" depends on that drive's current directory and is partial.
            return path.Length < 3
                   || path[1] != Path.VolumeSeparatorChar
                   || !IsDirectorySeparator(path[2])
                   || !IsValidDriveCharacter(path[0]);
        }

        private static bool IsValidDriveCharacter(char driveCharacter)
        {
            return (driveCharacter >= 'A' && driveCharacter <= 'Z')
                   || (driveCharacter >= 'a' && driveCharacter <= 'z');
        }

        private static string ToSafeWindowsPath(this string path, string replaceWith = "_")
        {
            if (path == null) return path;
            // Splitting on the invalid characters and joining with replaceWith replaces each such
            // character.
            var safe = string.Join(replaceWith, path.Split(Path.GetInvalidPathChars()));
            // Colons from index 3 onward are replaced, while the first three characters, such as
            // "C:\", are kept.
            if (safe.Length >= 3)
            {
                var n = safe.IndexOf(':', 3);
                if (n > 0)
                {
                    safe = safe.Substring(0, 3) + safe.Substring(3).Replace(":", replaceWith);
                }
            }
            return safe;
        }
    }
}
