/*
 * Adapts System.IO.FileInfo to IFileInfo for Windows. The path is first passed through
 * LongPathHelper.ToLongPath, and the properties then read from that FileInfo.
 */
using System;
using Relativity.TransferApi.Core.Enumeration.Helpers;
using Relativity.TransferApi.Core.Interfaces.FileInfo;

namespace Relativity.TransferApi.Core.Utility
{
    internal class WindowsFileInfo : IFileInfo
    {
        private readonly System.IO.FileInfo _fileInfo;

        public WindowsFileInfo(string path)
        {
            // FullName reports this converted path, not the string the caller passed in.
            _fileInfo = new System.IO.FileInfo(LongPathHelper.ToLongPath(path));
        }

        public DateTime LastAccessTime => _fileInfo.LastAccessTime;
        
        public DateTime CreationTime => _fileInfo.CreationTime;
        
        public DateTime LastWriteTime => _fileInfo.LastWriteTime;
        
        public DateTime LastStatusChangeTime => _fileInfo.LastWriteTime;
        
        /// <summary>
        /// FileInfo fills in its state on first access and does not update it on its own, so Exists
        /// and the times are a snapshot rather than live values.
        /// </summary>
        public bool Exists => _fileInfo.Exists;

        public string FullName => _fileInfo.FullName;
    }
}
