/*
 * Creates a local directory at the referenced absolute path, converted to long-path form first.
 * Any failure is logged with the path marked as sensitive data and rethrown as
 * FailedToCreateDirectoryException. The work is synchronous, and a completed task is returned on
 * success.
 */
using Serilog;
using Relativity.TransferApi.Azure.Interfaces.Cloud.DataLake;
using Relativity.TransferApi.Core.Enumeration.Helpers;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Properties;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Exceptions;
using System;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Azure.Utility
{
	internal class LocalDirectoryCreator : IEmptyDirectoryCreator
	{
		private readonly IFileSystem _fileSystem;
		private readonly ILogger _logger;

		public LocalDirectoryCreator(IFileSystem fileSystem, ILogger logger)
		{
			_fileSystem = fileSystem;
			_logger = logger;
		}

		public Task CreateAsync(IReadOnlyReference transferReference, CancellationToken token)
		{
			try
			{
				// The long-path form lets the directory be created even when the path is longer
				// than the usual path-length limit.
				string destination = LongPathHelper.ToLongPath(transferReference.AbsolutePath);
				_fileSystem.Directory.CreateDirectory(destination);

			}
			catch (Exception ex)
			{
				_logger.WithSensitiveData(LoggerProperty.Destination, transferReference.AbsolutePath).Error(ex, "Failed to create a directory.");
				// The original exception goes only to the log; it is not attached to the new
				// exception.
				throw new FailedToCreateDirectoryException(Resources.FailedToCreateDirectoryException);
			}
			return Task.CompletedTask;

		}
	}
}
