/*
 * Adds a destination path check to the empty-directories transfer manager. Every other
 * collaborator is handed to the base class, and the logger is also kept here for failure
 * reporting. When validation throws, the source and destination paths are logged as sensitive data
 * and the same exception is rethrown.
 */
using System;
using System.Threading.Tasks;
using Relativity.TransferApi.Azure.Cloud.Adapters.Dto;
using Relativity.TransferApi.Azure.Interfaces.Cloud.DataLake;
using Relativity.TransferApi.Azure.Interfaces.Transfers.EmptyDirectories;
using Relativity.TransferApi.Azure.Transfers.DataLake.EmptyDirectories;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Policies;
using Serilog;

namespace Relativity.TransferApi.Azure.Transfers.DataLake.Upload
{
	internal class UploadEmptyDirectoriesTransferManager : EmptyDirectoriesTransferManager
	{
		private readonly ILogger _logger;
		private readonly IPathValidationPolicy _pathValidatorPolicy;

		public UploadEmptyDirectoriesTransferManager(
			IEnumerationOrchestrator enumerationOrchestrator,
			IEmptyDirectoryCreator emptyDirectoryCreator,
			IPathValidationPolicy pathValidatorPolicy,
			IEmptyDirectoryRequestCreator emptyDirectoryRequestCreator,
			ILogger logger)
				: base(logger, enumerationOrchestrator, emptyDirectoryCreator, emptyDirectoryRequestCreator)
		{
			_pathValidatorPolicy = pathValidatorPolicy;
			_logger = logger;
		}

		/// <summary>
		/// This performs path length validation as otherwise long paths (>256 chars)
		/// would be created by as part of every transfer
		/// </summary>
		protected override async Task ValidateRequestAsync(CloudInput<IReadOnlyReference, IReadOnlyReference> request)
		{
			try
			{
				// Only the destination is validated; the source path is logged but never checked.
				await _pathValidatorPolicy.ValidatePathAsync(request.Destination).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				_logger
					.WithSensitiveData(LoggerProperty.Source, request.Source.AbsolutePath)
					.WithSensitiveData(LoggerProperty.Destination, request.Destination.AbsolutePath)
					.Error(e, "Path does not comply with directory naming convention.");
				// A bare throw keeps the original exception and stack trace, so the failure still
				// reaches the caller after logging.
				throw;
			}
		}
	}
}
