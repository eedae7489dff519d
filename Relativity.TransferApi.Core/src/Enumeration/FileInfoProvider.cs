/*
 * Looks up file info on the real file system through one shared, lazily created instance,
 * converting each path to its long-path form first.
 */
using System;
using System.IO.Abstractions;
using Relativity.TransferApi.Core.Enumeration.Helpers;
using Relativity.TransferApi.Core.Interfaces.Enumeration;

namespace Relativity.TransferApi.Core.Enumeration
{
	internal class FileInfoProvider : IFileInfoProvider
	{
		private static readonly Lazy<FileInfoProvider> _INSTANCE =
			new Lazy<FileInfoProvider>(() => new FileInfoProvider(new FileSystem()));

		public static IFileInfoProvider Instance => _INSTANCE.Value;

		private readonly IFileSystem _fileSystem;

		/// <summary>
		/// Private, so all callers share Instance.
		/// </summary>
		private FileInfoProvider(IFileSystem fileSystem)
		{
			_fileSystem = fileSystem;
		}

		public IFileInfo GetFileInfo(string path)
		{
			return _fileSystem.FileInfo.FromFileName(LongPathHelper.ToLongPath(path));
		}
	}
}
