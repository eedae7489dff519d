/*
 * Provides drop-in replacements for the static System.IO.File methods that rewrite long rooted
 * paths into the Windows extended-length form before calling the real method. Every public wrapper
 * hands its path and a lambda to one of the two ExecuteSafe helpers. The helper runs the path
 * through MakeSafePath and invokes the lambda with the result. MakeSafePath relies on
 * ShouldTryToMakeLongPath to decide whether a path qualifies, and on RemoveLongPath so that an
 * already-prefixed path is never prefixed twice. The class holds no state, so calls can come in
 * any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using IoFile = System.IO.File;


namespace DiscoveryPortal.Common
{
    // FileUtils is a replacement class for IO.File.  Rooted file names longer than 250 characters are
    // converted to long file naming to take advantage of sizes greater than 260 character lengths.

    public static class FileUtils
    {
        /// <summary>
        /// Extended-length prefix for drive-letter paths; Win32 file APIs then skip normalization
        /// and allow paths beyond the 260-character limit.
        /// </summary>
        private const string LongPathPfx = @"\\?\";
        /// <summary>
        /// Extended-length prefix for UNC paths: "\\server\share\x" becomes
        /// "\\?\UNC\server\share\x", replacing the two leading backslashes rather than keeping
        /// them.
        /// </summary>
        private const string LongUncPathPfx = @"\\?\UNC\";

        /// <summary>
        /// Returns null, relative, short and "\"-rooted paths unchanged. Any other path is
        /// normalized to exactly one prefix. Example: a 300-character "C:\a\...\f.txt" becomes
        /// "\\?\C:\a\...\f.txt", and a 300-character "\\srv\share\...\f.txt" becomes
        /// "\\?\UNC\srv\share\...\f.txt".
        /// </summary>
        internal static string MakeSafePath(string s)
        {
            if (s == null)
                return s;
            // Don't modify relative paths. A long prefix would revert to normal path handling
            if (!Path.IsPathRooted(s))
                return s;

            // Try not to break other library code that expects unmangled paths
            if (!ShouldTryToMakeLongPath(s))
                return s;

            // Remove and re-add a long prefix to both avoid breaking UNC handling for in 
            // Windows and avoid using the long-prefix on already long-prefixed strings.
            string withoutLong = RemoveLongPath(s);
            // Once any prefix has been removed, a leading double backslash is handled as a UNC
            // server/share name, which needs the UNC form of the prefix.
            if (withoutLong.StartsWith(@"\\"))
            {
                // Need to add the UNC Path . As the original path started
                // with the two slash characters already, remove them here
                // before concatenation of the UNC prefix.
                withoutLong = withoutLong.Substring(2);
                return LongUncPathPfx + withoutLong;
            }

            return LongPathPfx + withoutLong;
        }

        /// <summary>
        /// Inverse of MakeSafePath, leaving null, relative and unprefixed paths as given. Example:
        /// "\\?\UNC\srv\share\f" gives "\\srv\share\f", and "\\?\C:\f" gives "C:\f".
        /// </summary>
        internal static string RemoveLongPath(string s)
        {
            if (s == null)
                return s;
            if (!Path.IsPathRooted(s))
                return s;
            // The UNC prefix must be tested first because it also begins with "\\?\". Stripping
            // only the plain prefix would leave "UNC\srv\share\..." behind.
            if (s.StartsWith(LongUncPathPfx))
            {
                string ret = s.Substring(LongUncPathPfx.Length);
                // Restores the two backslashes that MakeSafePath dropped when it added the UNC
                // prefix.
                return @"\\" + ret;
            }
            if (s.StartsWith(LongPathPfx))
                return s.Substring(LongPathPfx.Length);
            return s;
        }

        /// <summary>
        /// A path qualifies only when it is rooted, longer than 250 characters, and has a root
        /// other than a bare "\". The length test is on the string as passed, so 250 characters
        /// stay unchanged and 251 are converted.
        /// </summary>
        private static bool ShouldTryToMakeLongPath(string path)
        {
            // Assume strings that aren't rooted are more likely to break than be saved by 
            // forcing long path handling.  E.g. network drive paths with no server name.
            if (!Path.IsPathRooted(path))
                return false;

            // Win32 file I/O functions that don't support long paths either fail or treat 
            // the path in some unexpected way if the path is just a root without 
            // any subdirectories or files.  Only paths longer than 250 characters are converted.
            if (path.Length <= 250)
                return false;

            string root = Path.GetPathRoot(path);
            // Path.GetPathRoot returns just "\" for a path rooted on the current drive with no
            // drive letter, such as "\dir\file". That form has no drive or server to put after the
            // prefix, so it is left alone.
            if (root.Length == 1 && root == @"\")  // Special case for '\dir\filename'
                return false;

            return true;
        }

        public static void AppendAllLines(string path, IEnumerable<string> contents)
        {
            // Only the path argument goes through MakeSafePath; contents and encoding reach
            // File.AppendAllLines exactly as supplied.
            ExecuteSafe(path, p => { IoFile.AppendAllLines(p, contents); });
        }

        public static void AppendAllLines(string path, IEnumerable<string> contents, Encoding encoding)
        {
            ExecuteSafe(path, p => { IoFile.AppendAllLines(p, contents, encoding); });
        }

        public static void AppendAllText(string path, string contents)
        {
            ExecuteSafe(path, p => { IoFile.AppendAllText(p, contents); });
        }

        public static void AppendAllText(string path, string contents, Encoding encoding)
        {
            ExecuteSafe(path, p => { IoFile.AppendAllText(p, contents, encoding); });
        }

        public static StreamWriter AppendText(string path)
        {
            // The returned writer holds the file open, and the caller owns and must dispose it.
            return ExecuteSafe(path, IoFile.AppendText);
        }

        public static void Copy(string sourceFileName, string destFileName)
        {
            // Only the source name is converted; destFileName is handed to File.Copy exactly as
            // given.
            ExecuteSafe(sourceFileName, p => { IoFile.Copy(p, destFileName); });
        }

        public static void Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            ExecuteSafe(sourceFileName, p => { IoFile.Copy(p, destFileName, overwrite); });
        }

        public static FileStream Create(string path)
        {
            return ExecuteSafe(path, IoFile.Create);
        }

        public static FileStream Create(string path, int bufferSize)
        {
            return ExecuteSafe(path, p => IoFile.Create(p, bufferSize));
        }

        public static FileStream Create(string path, int bufferSize, FileOptions options)
        {
            return ExecuteSafe(path, p => IoFile.Create(p, bufferSize, options));
        }

        public static StreamWriter CreateText(string path)
        {
            return ExecuteSafe(path, IoFile.CreateText);
        }

        public static void Decrypt(string path)
        {
            ExecuteSafe(path, IoFile.Decrypt);
        }

        public static void Delete(string path)
        {
            ExecuteSafe(path, IoFile.Delete);
        }

        public static void Encrypt(string path)
        {
            ExecuteSafe(path, IoFile.Encrypt);
        }

        /// <summary>
        /// Uses the generic ExecuteSafe, and a bool result is returned without any post-processing.
        /// </summary>
        public static bool Exists(string path)
        {
            return ExecuteSafe(path, IoFile.Exists);
        }

        public static FileAttributes GetAttributes(string path)
        {
            return ExecuteSafe(path, IoFile.GetAttributes);
        }

        public static DateTime GetCreationTime(string path)
        {
            return ExecuteSafe(path, IoFile.GetCreationTime);
        }

        public static DateTime GetCreationTimeUtc(string path)
        {
            return ExecuteSafe(path, IoFile.GetCreationTimeUtc);
        }

        public static DateTime GetLastAccessTime(string path)
        {
            return ExecuteSafe(path, IoFile.GetLastAccessTime);
        }

        public static DateTime GetLastAccessTimeUtc(string path)
        {
            return ExecuteSafe(path, IoFile.GetLastAccessTimeUtc);
        }

        public static DateTime GetLastWriteTime(string path)
        {
            return ExecuteSafe(path, IoFile.GetLastWriteTime);
        }

        public static DateTime GetLastWriteTimeUtc(string path)
        {
            return ExecuteSafe(path, IoFile.GetLastWriteTimeUtc);
        }

        public static void Move(string sourceFileName, string destFileName)
        {
            // As with Copy, only the source is converted and destFileName passes through
            // unchanged.
            ExecuteSafe(sourceFileName, p => IoFile.Move(p, destFileName));
        }

        public static FileStream Open(string path, FileMode mode)
        {
            return ExecuteSafe(path, p => IoFile.Open(p, mode));
        }

        public static FileStream Open(string path, FileMode mode, FileAccess access)
        {
            return ExecuteSafe(path, p => IoFile.Open(p, mode, access));
        }

        public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return ExecuteSafe(path, p => IoFile.Open(p, mode, access, share));
        }

        public static FileStream OpenRead(string path)
        {
            return ExecuteSafe(path, IoFile.OpenRead);
        }

        public static StreamReader OpenText(string path)
        {
            return ExecuteSafe(path, IoFile.OpenText);
        }

        public static FileStream OpenWrite(string path)
        {
            return ExecuteSafe(path, IoFile.OpenWrite);
        }

        public static byte[] ReadAllBytes(string path)
        {
            return ExecuteSafe(path, IoFile.ReadAllBytes);
        }

        public static string[] ReadAllLines(string path)
        {
            return ExecuteSafe(path, IoFile.ReadAllLines);
        }

        public static string[] ReadAllLines(string path, Encoding encoding)
        {
            return ExecuteSafe(path, p => IoFile.ReadAllLines(p, encoding));
        }

        public static string ReadAllText(string path)
        {
            return ExecuteSafe(path, IoFile.ReadAllText);
        }

        public static string ReadAllText(string path, Encoding encoding)
        {
            return ExecuteSafe(path, p => IoFile.ReadAllText(p, encoding));
        }

        public static IEnumerable<string> ReadLines(string path)
        {
            return ExecuteSafe(path, IoFile.ReadLines);
        }

        public static IEnumerable<string> ReadLines(string path, Encoding encoding)
        {
            return ExecuteSafe(path, p => IoFile.ReadLines(p, encoding));
        }

        public static void Replace(string sourceFileName, string destinationFileName, string destinationBackupFileName)
        {
            // Only the source is converted; the destination and backup names are passed unchanged.
            ExecuteSafe(sourceFileName, p => IoFile.Replace(p, destinationFileName, destinationBackupFileName));
        }

        public static void Replace(string sourceFileName, string destinationFileName, string destinationBackupFileName, bool ignoreMetadataErrors)
        {
            ExecuteSafe(sourceFileName, p => IoFile.Replace(p, destinationFileName, destinationBackupFileName, ignoreMetadataErrors));
        }

        public static void SetAttributes(string path, FileAttributes fileAttributes)
        {
            ExecuteSafe(path, p => IoFile.SetAttributes(p, fileAttributes));
        }

        public static void SetCreationTime(string path, DateTime creationTime)
        {
            ExecuteSafe(path, p => IoFile.SetCreationTime(p, creationTime));
        }

        public static void SetCreationTimeUtc(string path, DateTime creationTimeUtc)
        {
            ExecuteSafe(path, p => IoFile.SetCreationTimeUtc(p, creationTimeUtc));
        }

        public static void SetLastAccessTime(string path, DateTime lastAccessTime)
        {
            ExecuteSafe(path, p => IoFile.SetLastAccessTime(p, lastAccessTime));
        }

        public static void SetLastAccessTimeUtc(string path, DateTime lastAccessTimeUtc)
        {
            ExecuteSafe(path, p => IoFile.SetLastAccessTimeUtc(p, lastAccessTimeUtc));
        }

        public static void SetLastWriteTime(string path, DateTime lastWriteTime)
        {
            ExecuteSafe(path, p => IoFile.SetLastWriteTime(p, lastWriteTime));
        }

        public static void SetLastWriteTimeUtc(string path, DateTime lastWriteTimeUtc)
        {
            ExecuteSafe(path, p => IoFile.SetLastWriteTimeUtc(p, lastWriteTimeUtc));
        }

        public static void WriteAllBytes(string path, byte[] bytes)
        {
            ExecuteSafe(path, p => IoFile.WriteAllBytes(p, bytes));
        }

        public static void WriteAllLines(string path, IEnumerable<string> contents)
        {
            ExecuteSafe(path, p => IoFile.WriteAllLines(p, contents));
        }

        public static void WriteAllLines(string path, string[] contents)
        {
            ExecuteSafe(path, p => IoFile.WriteAllLines(p, contents));
        }

        public static void WriteAllLines(string path, IEnumerable<string> contents, Encoding encoding)
        {
            ExecuteSafe(path, p => IoFile.WriteAllLines(p, contents, encoding));
        }

        public static void WriteAllLines(string path, string[] contents, Encoding encoding)
        {
            ExecuteSafe(path, p => IoFile.WriteAllLines(p, contents, encoding));
        }

        public static void WriteAllText(string path, string contents)
        {
            ExecuteSafe(path, p => IoFile.WriteAllText(p, contents));
        }

        public static void WriteAllText(string path, string contents, Encoding encoding)
        {
            ExecuteSafe(path, p => IoFile.WriteAllText(p, contents, encoding));
        }

        /// <summary>
        /// Used by the void wrappers: the converted path is the only thing changed before the
        /// callback runs.
        /// </summary>
        private static void ExecuteSafe(string path, Action<string> expression)
        {
            var safePath = MakeSafePath(path);
            expression(safePath);
        }

        /// <summary>
        /// Used by the value-returning wrappers. A result whose type is string goes through
        /// RemoveLongPath before it is returned; results of any other type, including string
        /// arrays, streams and dates, come back untouched.
        /// </summary>
        private static T ExecuteSafe<T>(string path, Func<string, T> expression)
        {
            var safePath = MakeSafePath(path);
            var result = expression(safePath);
            if (result is string)
            {
                // T is an open type parameter here, so the value is cast through object to reach
                // string, and Convert.ChangeType converts the stripped string back to T.
                return (T)Convert.ChangeType(RemoveLongPath(((string)(object)result)), typeof(T));
            }
            return result;
        }
    }

}
