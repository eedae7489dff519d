/*
 * Provides file metadata on Linux by combining two views of the same long-form path. Mono.Unix's
 * UnixFileInfo supplies the status-change time, which System.IO.FileInfo lacks. FileInfo supplies
 * the other timestamps and the full name.
 */
using System;
using Mono.Unix;
using Relativity.TransferApi.Core.Enumeration.Helpers;
using Relativity.TransferApi.Core.Interfaces.FileInfo;

namespace Relativity.TransferApi.Core.Utility
{
	internal class LinuxFileInfo : IFileInfo
	{
		private readonly UnixFileInfo _unixFileInfo;
		private readonly System.IO.FileInfo _fileInfo;

		public LinuxFileInfo(string path)
		{
			string longPath = LongPathHelper.ToLongPath(path);
			_unixFileInfo = new UnixFileInfo(longPath);
			_fileInfo = new System.IO.FileInfo(longPath);
		}

		public DateTime LastAccessTime => _fileInfo.LastAccessTime;

		public DateTime CreationTime => _fileInfo.CreationTime;

		public DateTime LastWriteTime => _fileInfo.LastWriteTime;
		
		public DateTime LastStatusChangeTime => _unixFileInfo.LastStatusChangeTime;

		/// <summary>
		/// The file counts as existing only when both views report that it exists.
		/// </summary>
		public bool Exists => _unixFileInfo.Exists && _fileInfo.Exists;

		public string FullName => _fileInfo.FullName;
	}
}
