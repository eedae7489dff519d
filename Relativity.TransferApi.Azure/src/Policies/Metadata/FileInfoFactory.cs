/*
 * Builds file info for Bedrock metadata, choosing the Windows or Linux implementation from the
 * cross-platform check. When construction throws or the file does not exist, a warning is logged
 * and BedrockDefaultFileInfo is returned, so callers always get an object. The safe variant also
 * wraps the result in SafeFileInfo with the 2000-01-01 default.
 */
using System;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.FileInfo;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Utility;
using Serilog;

namespace Relativity.TransferApi.Azure.Policies.Metadata
{
	internal class FileInfoFactory : IFileInfoFactory
	{
		private readonly ICrossPlatform _crossPlatform;
		private readonly ILogger _logger;

		public FileInfoFactory(ICrossPlatform crossPlatform, ILogger logger)
		{
			_crossPlatform = crossPlatform;
			_logger = logger;
		}

		public IFileInfo CreateFileInfoForBedrock(string path)
		{
			if (TryCreate(path, _crossPlatform, out IFileInfo fileInfo))
			{
				return fileInfo;
			}

			_logger.WithSensitiveData(LoggerProperty.Source, path)
					.Warning("Returned file info \"exists\" property is false");
			return new BedrockDefaultFileInfo();
		}

		public IFileInfo CreateSafeFileInfoForBedrock(string path)
		{
			return new SafeFileInfo(CreateFileInfoForBedrock(path), BedrockMetadataConstants.DateTimeDefaultValue, _logger);
		}

		private bool TryCreate(string path, ICrossPlatform crossPlatform, out IFileInfo fileInfo)
		{
			fileInfo = null;
			try
			{
				if (crossPlatform.IsWindows)
				{
					fileInfo = new WindowsFileInfo(path);
				}
				else
				{
					fileInfo = new LinuxFileInfo(path);
				}
			}
			catch (Exception e)
			{
				_logger.WithSensitiveData(LoggerProperty.Source, path).Warning($"Error occurred during file info creation: {e.Message}");
				// The caller then logs its own non-existence warning, so a failed construction
				// produces two warnings.
				return false;
			}

			return fileInfo.Exists;
		}
	}
}
