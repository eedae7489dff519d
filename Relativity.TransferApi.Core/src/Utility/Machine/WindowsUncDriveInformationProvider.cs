/*
 * Reads drive format, type and space for a node on a Windows UNC share, using native calls on the
 * share root because DriveInfo is not used for this case. The constructor finds the root once.
 * Each native call gets that root with a trailing backslash. A failed call throws Win32Exception,
 * which the base class logs and rethrows.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Dto;
using Serilog;

namespace Relativity.TransferApi.Core.Utility.Machine
{
    internal sealed class WindowsUncDriveInformationProvider : DriveInformationProvider
    {
        private readonly Lazy<string> _normalizedUncPath;

        public WindowsUncDriveInformationProvider(ILogger logger, INode node) : base(logger, node)
        {
            // For a node at "\\house\share\dir\file", the root is "\\house\share", so every query
            // is made against the share and not the node itself.
            string rootUncPath = Path.GetPathRoot(node.AbsolutePath);
            
            // Path.GetPathRoot may return UNC share without trailing backslash e.g. '\\house\share'
            // Native windows APIs we call require a '\' at the end e.g. '\\house\share\'
            _normalizedUncPath = new Lazy<string>(() => rootUncPath.EndsWith(@"\", StringComparison.OrdinalIgnoreCase)
                ? rootUncPath
                : rootUncPath + @"\");
        }

        protected override DriveInformation GetDriveInformationImpl()
        {
            // The format query runs first. If it fails, the type and space queries are never made.
            string driveFormat = GetDriveFormat();
            DriveType driveType = GetDriveType();
            (ulong totalBytes, ulong totalFreeBytes, ulong freeBytes) = GetDiskFreeSpace();
            return new DriveInformation(driveFormat, driveType, totalBytes, totalFreeBytes, freeBytes);
        }

        private string GetDriveFormat()
        {
            // Both buffers use the same capacity that is passed to the native call as their size,
            // so the two numbers must change together.
            var volumeNameBuffer = new StringBuilder(261);
            var fileSystemNameBuffer = new StringBuilder(261);
            // Volume name and the three out values are ignored. Only the file system name buffer
            // is used.
            bool success = NativeMethods.GetVolumeInformation(_normalizedUncPath.Value, volumeNameBuffer,
                261,
                out _,
                out _,
                out _,
                fileSystemNameBuffer, 261);

            if (!success)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return fileSystemNameBuffer.ToString();
        }

        private DriveType GetDriveType()
        {
            uint driveType = NativeMethods.GetDriveType(_normalizedUncPath.Value);
            // The cast does no check. It relies on DriveType using the same numbers as the Win32
            // drive type codes.
            var typedDriveType = (DriveType) driveType;
            return typedDriveType;
        }

        private (ulong TotalBytes, ulong TotalFreeBytes, ulong FreeBytes) GetDiskFreeSpace()
        {
            // The out values come in the order free, total, total free. They are reordered into
            // the tuple here and then into the DriveInformation constructor, so a swap in either
            // place would mix up the figures.
            bool success = NativeMethods.GetDiskFreeSpaceEx(_normalizedUncPath.Value,
                out ulong freeBytes,
                out ulong totalBytes,
                out ulong totalFreeBytes);

            if (!success)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            
            return (totalBytes, totalFreeBytes, freeBytes);
        }
    }
}
