/*
 * Gets a file's length in bytes from the file info provider.
 */
using System.IO.Abstractions;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Serilog;

namespace Relativity.TransferApi.Core.Enumeration
{
	internal class LinuxFileSizeProvider : IFileSizeProvider
	{
		private readonly IFileInfoProvider _fileInfoProvider;
		private readonly ILogger _logger;

		public LinuxFileSizeProvider(IFileInfoProvider fileInfoProvider, ILogger logger)
		{
			_fileInfoProvider = fileInfoProvider;
			_logger = logger;
		}

		public long GetFileSize(string path)
		{
			var info = _fileInfoProvider.GetFileInfo(path);

			// A missing file is logged and reported as size 0 rather than throwing, so to callers
			// it looks the same as an empty file.
			if (!info.Exists)
			{
				_logger.Information("File does not exist. Returning 0 size.");
				return 0;
			}

			return info.Length;
		}
	}
}
