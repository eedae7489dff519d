/*
 * Reads Windows find-data records and queries native file attributes. Sizes and last write times
 * are rebuilt from split 32-bit words, existence checks call GetFileAttributes on long-path forms,
 * and symbolic links are sized by querying the size of the node path built for them. Each native
 * call uses a new NativeMethodsImpl.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Enumeration.Helpers;
using Relativity.TransferApi.Core.Interfaces.Enumeration;

namespace Relativity.TransferApi.Core.Enumeration.Native
{
	internal static class NativeMethodHelper
    {
        /// <summary>
        /// GetFileAttributes returns uint.MaxValue (INVALID_FILE_ATTRIBUTES) when the path cannot
        /// be queried.
        /// </summary>
        private const uint _NULL_ATTRIBUTE = uint.MaxValue;

        public static long ToSize(this NativeFindData findData, INode parentNode, INozallaNorry nozallaNorry)
        {
            // Links are sized through the native file size query on their path rather than from
            // the size words in the record.
            if (!IsSymbolicLink(findData))
            {
                return ToSize(findData);
            }

            return ToSymlinkDestinationSize(findData, parentNode, nozallaNorry);
        }

        public static long ToSize(this NativeFindData findData)
        {
            return CombineHighLowInts(findData.nFileSizeHigh, findData.nFileSizeLow);
        }

        public static DateTime ToDateTime(this NativeFindData findData)
        {
            return DateTime.FromFileTime(ToFileTime(findData));
        }

        public static long ToFileTime(this NativeFindData findData)
        {
            return CombineHighLowInts(findData.ftLastWriteTime_dwHighDateTime,
                findData.ftLastWriteTime_dwLowDateTime);
        }

        public static bool IsDirectory(NativeFindData findData)
        {
            return findData.dwFileAttributes.IsDirectory();
        }

        public static bool IsSymbolicLink(NativeFindData findData)
        {
            return findData.dwFileAttributes.IsSymbolicLink();
        }

        public static bool FileExists(string path)
        {
            // Paths that already carry \\?\ are kept as they are, so they are not prefixed a
            // second time.
            string longPath = path.StartsWith(LongPathHelper.WINDOWS_LONG_LOCAL_PATH_PREFIX, StringComparison.OrdinalIgnoreCase) ? path : LongPathHelper.ToLongPath(path);
            uint fileAttributes = NativeMethodsFactory.Create().GetFileAttributes(longPath);
            // A path counts as a file only when the query succeeds and the directory flag is
            // clear; DirectoryExists requires the flag to be set.
            return fileAttributes != _NULL_ATTRIBUTE && !HasDirectoryFlag(fileAttributes);
        }

        public static bool DirectoryExists(string path)
        {
            string longPath = path.StartsWith(LongPathHelper.WINDOWS_LONG_LOCAL_PATH_PREFIX, StringComparison.OrdinalIgnoreCase) ? path : LongPathHelper.ToLongPath(path);
            uint fileAttributes = NativeMethodsFactory.Create().GetFileAttributes(longPath);
            return fileAttributes != _NULL_ATTRIBUTE && HasDirectoryFlag(fileAttributes);
        }

        public static bool IsDotOrTwoDotPath(NativeFindData findData)
        {
            if (string.IsNullOrEmpty(findData.cFileName))
            {
                return false;
            }
            // True only for "." and ".."; names such as ".git" or "..." return false, and an empty
            // name returns false.
            return findData.cFileName[0] == '.' && (findData.cFileName.Length == 1 || (findData.cFileName[1] == '.' && findData.cFileName.Length == 2));
        }

        private static long CombineHighLowInts(uint high, uint low)
        {
            // Example: high 1 and low 5 give (1 << 32) | 5 = 4294967301; the high word must be
            // widened to long before shifting.
            return ((long)high << 32) | low;
        }

        private static bool HasDirectoryFlag(uint attributes)
        {
            return ((FileAttributes)attributes).IsDirectory();
        }

        private static long ToSymlinkDestinationSize(NativeFindData findData, INode parentNode,
            INozallaNorry nozallaNorry)
        {
            INode file = nozallaNorry.CreateFile(findData.cFileName, parentNode, ToDateTime(findData), ToSize(findData));
            // Any failure in the size query yields 0, since the status code is discarded here.
            return NativeMethodsFactory.Create().GetFileSize(file.AbsolutePath).FileSize;
        }
    }
}
