/*
 * Linux file helpers built on Mono.Unix syscalls that read attributes from FileInfo and follow
 * symbolic link chains with readlink. ToSize walks the chain to the final file and returns its
 * length, while GetSymlinkTarget walks it to the final path. Both grow their buffer when a read
 * fills it and then retry.
 */
using System.IO;
using System.Text;
using Mono.Unix.Native;
using Relativity.DataTransfer.Nodes;

namespace Relativity.TransferApi.Core.Enumeration.Native
{
	internal static class LinuxNativeMethodHelpers
    {
        private const int _DEFAULT_READLINK_BUFFER_CAPACITY = 2048;
        
        public static long ToSize(this FileInfo fileInfo)
        {
            StringBuilder strBuffer = new StringBuilder(_DEFAULT_READLINK_BUFFER_CAPACITY);
            strBuffer.Append(fileInfo.FullName);

            // Each pass resolves one link level relative to the link's own directory and repeats
            // until the current file is no longer a link; a target that does not exist yields size
            // 0.
            while (IsSymbolicLink(fileInfo))
            {
                Syscall.readlink(fileInfo.FullName, strBuffer);

                // A full buffer may mean the link text was cut short, so capacity grows and the
                // same link is read again.
                if (ExtendStringBuilderIfCapacityIsReached(strBuffer))
                {
                    continue;
                }
                
                string symlinkTargetPath = Path.GetFullPath(Path.Combine(fileInfo.DirectoryName, strBuffer.ToString()));
                if (!File.Exists(symlinkTargetPath))
                {
                    return 0;
                }
                
                fileInfo = new FileInfo(symlinkTargetPath);
            }

            return fileInfo.Length;
        }

        public static bool IsDirectory(FileInfo fileInfo)
        {
            return fileInfo.Attributes.IsDirectory();
        }

        public static bool IsSymbolicLink(FileInfo fileInfo)
        {
            return fileInfo.Attributes.IsSymbolicLink();
        }
        
        private static bool ExtendStringBuilderIfCapacityIsReached(StringBuilder sb)
        {
            // Example: with capacity 2048 and 2048 characters held, capacity becomes 4096 and true
            // is returned; any shorter content returns false.
            if(sb.Length != sb.Capacity)
            {
                return false;
            }

            sb.Capacity += _DEFAULT_READLINK_BUFFER_CAPACITY;
            return true;
        }
        
        public static string GetSymlinkTarget(this FileInfo fileInfo)
        {
            StringBuilder strBuffer = new StringBuilder(_DEFAULT_READLINK_BUFFER_CAPACITY);
            strBuffer.Append(fileInfo.FullName);

            while (IsSymbolicLink(fileInfo))
            {
                Syscall.readlink(fileInfo.FullName, strBuffer);
                
                if (ExtendStringBuilderIfCapacityIsReached(strBuffer))
                {
                    continue;
                }

                string symlinkTargetPath = Path.GetFullPath(Path.Combine(fileInfo.DirectoryName, strBuffer.ToString()));
                fileInfo = new FileInfo(symlinkTargetPath);
                // Unlike ToSize, a missing target ends the walk and its path is still returned.
                if (!File.Exists(symlinkTargetPath))
                {
                    break;
                }
            }

            return fileInfo.FullName;
        }
    }
}
