/*
 * Builds Data Movement library option objects for file and directory uploads and downloads. They
 * are built from TransferOptions and the current platform, and each method logs the chosen
 * settings at information level. Uploads preserve SMB attributes only when running on Windows.
 * Directory operations copy the Recursive flag, and downloads copy the checksum-validation switch.
 * Some logged settings are never assigned here, so they show the library defaults.
 */
using Microsoft.Azure.Storage.DataMovement;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters;
using Relativity.TransferApi.Azure.Logging;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Interfaces;
using Serilog;

namespace Relativity.TransferApi.Azure.Cloud.Adapters
{
	internal class TransferConfigurationAdapter : ITransferConfigurationAdapter
	{
		private readonly ICrossPlatform _crossPlatform;
		private readonly ILogger _logger;
		/// <summary>
		/// One message is shared by all four log calls, so entries differ only in their attached
		/// properties.
		/// </summary>
		private const string _MSG = "DMLib options.";

		public TransferConfigurationAdapter(ILogger logger, ICrossPlatform crossPlatform)
		{
			_logger = logger;
			_crossPlatform = crossPlatform;
		}

		/// <summary>
		/// This takes no TransferOptions, so a single-file upload depends only on the platform.
		/// </summary>
		public UploadOptions AdaptForFileUpload()
		{
			bool isWindows = _crossPlatform.IsWindows;
			var uploadOptions = new UploadOptions
			{
				PreserveSMBAttributes = isWindows
			};

			// PreserveSMBPermissions and DestinationAccessCondition are not set above, so their
			// library defaults are logged. SMB attributes go under the PreserveFileAttributes key
			// here, while downloads use PreserveSMBAttributes.
			_logger.ForContext(AzureLoggerProperty.PreserveFileAttributes, uploadOptions.PreserveSMBAttributes)
				.ForContext(AzureLoggerProperty.PreserveSMBPermissions, uploadOptions.PreserveSMBPermissions)
				.ForContext(AzureLoggerProperty.DestinationAccessCondition, uploadOptions.DestinationAccessCondition)
				.Information(_MSG);
			return uploadOptions;
		}

		public UploadDirectoryOptions AdaptForDirectoryUpload(TransferOptions transferOptions)
		{
			bool isWindows = _crossPlatform.IsWindows;
			var uploadOptions = new UploadDirectoryOptions
			{
				FollowSymlink = transferOptions.FollowDirectorySymlinks,
				PreserveSMBAttributes = isWindows,
				Recursive = transferOptions.Recursive
			};

			_logger.ForContext(AzureLoggerProperty.Recursive, uploadOptions.Recursive)
				.ForContext(AzureLoggerProperty.PreserveFileAttributes, uploadOptions.PreserveSMBAttributes)
				.ForContext(AzureLoggerProperty.FollowSymlink, uploadOptions.FollowSymlink)
				.Information(_MSG);
			return uploadOptions;
		}

		public DownloadOptions AdaptForFileDownload(TransferOptions transferOptions)
		{
			// Only checksum validation is chosen; the SMB and access-condition values logged below
			// are library defaults.
			var downloadOptions = new DownloadOptions
			{
				DisableContentMD5Validation = transferOptions.DisableChecksumValidationForDownload,
			};

			_logger.ForContext(AzureLoggerProperty.DisableContentMD5Validation, downloadOptions.DisableContentMD5Validation)
				.ForContext(AzureLoggerProperty.PreserveSMBAttributes, downloadOptions.PreserveSMBAttributes)
				.ForContext(AzureLoggerProperty.PreserveSMBPermissions, downloadOptions.PreserveSMBPermissions)
				.ForContext(AzureLoggerProperty.SourceAccessCondition, downloadOptions.SourceAccessCondition)
				.Information(_MSG);

			return downloadOptions;
		}

		public DownloadDirectoryOptions AdaptForDirectoryDownload(TransferOptions transferOptions)
		{
			// Directory downloads set no SMB or symlink options, only recursion, checksum
			// validation and listing page size.
			var downloadOptions = new DownloadDirectoryOptions
			{
				Recursive = transferOptions.Recursive,
				DisableContentMD5Validation = transferOptions.DisableChecksumValidationForDownload,
				RemoteEnumerationSegmentSize = AzureConstants.REMOTE_ENUMERATION_DEFAULT_PAGE_SIZE,
			};

			_logger.ForContext(AzureLoggerProperty.Recursive, downloadOptions.Recursive)
				.ForContext(AzureLoggerProperty.RemoteEnumerationSegmentSize, downloadOptions.RemoteEnumerationSegmentSize)
				.ForContext(AzureLoggerProperty.DisableContentMD5Validation, downloadOptions.DisableContentMD5Validation)
				.Information(_MSG);
			return downloadOptions;
		}
	}
}
