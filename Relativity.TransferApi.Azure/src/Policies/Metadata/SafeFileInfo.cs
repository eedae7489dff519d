using System;
using Relativity.TransferApi.Core.Interfaces.FileInfo;
using Serilog;

namespace Relativity.TransferApi.Azure.Policies.Metadata
{
	/// <summary>
	/// Reads the dates of another file info; a date that cannot be read is logged and given as the
	/// default date instead.
	/// </summary>
	internal class SafeFileInfo : IFileInfo
	{
		private readonly IFileInfo _fileInfo;
		private readonly DateTime _defaultValue;
		private readonly ILogger _logger;

		public SafeFileInfo(IFileInfo fileInfo, DateTime defaultValue, ILogger logger)
		{
			_fileInfo = fileInfo;
			_defaultValue = defaultValue;
			_logger = logger;
		}

		public DateTime LastAccessTime => Read(() => _fileInfo.LastAccessTime, nameof(LastAccessTime));

		public DateTime CreationTime => Read(() => _fileInfo.CreationTime, nameof(CreationTime));

		public DateTime LastWriteTime => Read(() => _fileInfo.LastWriteTime, nameof(LastWriteTime));

		public DateTime LastStatusChangeTime => Read(() => _fileInfo.LastStatusChangeTime, nameof(LastStatusChangeTime));

		public bool Exists => _fileInfo.Exists;

		private DateTime Read(Func<DateTime> read, string name)
		{
			try
			{
				return read();
			}
			catch (Exception ex)
			{
				_logger.Warning(ex, $"Could not read {name} of the file; the default value is used.");
				return _defaultValue;
			}
		}
	}
}
