/*
 * Wraps the static Data Movement TransferManager upload and download calls so that each one
 * follows the same sequence: prepare the context, log the start, run the transfer, and log the
 * outcome. Each public method casts the incoming TransferContext to the directory or single-item
 * context type the underlying call expects. It then passes a deferred call to one of two
 * ExecuteTransferAsync overloads: one for calls that return a TransferStatus, and one for
 * single-item calls that return nothing. Before each run, the context's logger is replaced with an
 * adapted form of this class's logger and the global user agent prefix is set. Failures are logged
 * and rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Storage.Blob;
using Microsoft.Azure.Storage.DataMovement;
using Microsoft.Azure.Storage.DataMovement.Dto;
using Relativity.TransferApi.Azure.Cloud.Adapters.Dto;
using Relativity.TransferApi.Azure.Interfaces.Cloud;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Logging;
using Serilog;

namespace Relativity.TransferApi.Azure.Cloud
{
	internal class TransferManagerWrapper : IBlobTransferManager
	{
		private readonly ILogger _logger;
		private readonly IDataMovementLoggerAdapter _dataMovementLoggerAdapter;

		public TransferManagerWrapper(ILogger logger, IDataMovementLoggerAdapter dataMovementLoggerAdapter)
		{
			_logger = logger;
			_dataMovementLoggerAdapter = dataMovementLoggerAdapter;
		}

		/// <inheritdoc />
		public async Task<TransferStatus> UploadDirectoryAsync(CloudTransferInput<string, CloudBlobDirectory, UploadDirectoryOptions> input, TransferContext context,
			CancellationToken cancellationToken)
		{
			// The explicit cast throws InvalidCastException when the context is of another type,
			// and because it runs before ExecuteTransferAsync, that failure is not logged by its
			// catch.
			var transferContext = (DirectoryTransferContext) context;

			return await ExecuteTransferAsync(
				input.Source,
				input.Destination.ToString(),
				context,
				() => TransferManager.UploadDirectoryAsync(input.Source, input.Destination, input.Options, transferContext, cancellationToken))
				.ConfigureAwait(false);
		}

		/// <inheritdoc />
		public async Task UploadFileAsync(CloudTransferInput<string, CloudBlob, UploadOptions> input, TransferContext context, CancellationToken cancellationToken)
		{
			var transferContext = (SingleTransferContext) context;

			await ExecuteTransferAsync(
				input.Source,
				input.Destination.ToString(),
				context,
				() => TransferManager.UploadAsync(input.Source, input.Destination, input.Options, transferContext, cancellationToken))
				.ConfigureAwait(false);
		}

		/// <inheritdoc />
		public async Task<TransferStatus> UploadItemsAsync(CloudTransferInput<IEnumerable<TransferItem>, CloudBlobDirectory, UploadDirectoryOptions> input, TransferContext context,
			CancellationToken cancellationToken)
		{
			var transferContext = (DirectoryTransferContext) context;

			return await ExecuteTransferAsync(
				"List of items",
				input.Destination.Uri.ToString(),
				context,
				() => TransferManager.UploadAsync(input.Source, input.Destination, input.Options, transferContext, cancellationToken)).ConfigureAwait(false);
		}

		/// <inheritdoc />
		public async Task<TransferStatus> DownloadDirectoryAsync(
			CloudTransferInput<CloudBlobDirectory, string, DownloadDirectoryOptions> input,
			TransferContext context,
			CancellationToken cancellationToken)
		{
			var transferContext = (DirectoryTransferContext) context;

			return await ExecuteTransferAsync(input.Source.ToString(), input.Destination, context,
				() => TransferManager.DownloadDirectoryAsync(input.Source, input.Destination, input.Options, transferContext, cancellationToken))
				.ConfigureAwait(false);
		}

		/// <inheritdoc />
		public async Task DownloadFileAsync(CloudTransferInput<CloudBlob, string, DownloadOptions> input, TransferContext context, CancellationToken cancellationToken)
		{
			var transferContext = (SingleTransferContext) context;

			await ExecuteTransferAsync(input.Source.ToString(), input.Destination, context, () => TransferManager.DownloadAsync(input.Source, input.Destination, input.Options, transferContext, cancellationToken))
				.ConfigureAwait(false);
		}

		private async Task<TransferStatus> ExecuteTransferAsync(string source, string destination, TransferContext context, Func<Task<TransferStatus>> transferTask)
		{
			// Configure runs outside the try block, so an exception from it is not logged as a
			// transfer failure.
			Configure(context);

			try
			{
				LogStart(source, destination);
				// The delegate is invoked only here, so the transfer starts after the start entry
				// has been written.
				TransferStatus status = await transferTask.Invoke().ConfigureAwait(false);
				LogFinish(source, destination, status);

				return status;
			}
			catch (Exception ex)
			{
				// The log entry only adds context; the original exception propagates unchanged to
				// the caller.
				_logger.ErrorOperation(ex, Operation.TransferRunning);
				throw;
			}
		}

		private async Task ExecuteTransferAsync(string source, string destination, TransferContext context, Func<Task> transferTask)
		{
			Configure(context);

			try
			{
				LogStart(source, destination);
				await transferTask.Invoke().ConfigureAwait(false);
				LogFinish(source, destination);
			}
			catch (Exception ex)
			{
				_logger.ErrorOperation(ex, Operation.TransferRunning);
				throw;
			}
		}

		private void LogStart(string source, string destination)
		{
			_logger.WithSensitiveData(LoggerProperty.Source, source)
				.WithSensitiveData(LoggerProperty.Destination, destination)
				.StartOperation(Operation.TransferRunning);
		}

		/// <summary>
		/// status defaults to null for single-item transfers, which produce no TransferStatus; in
		/// that case only source and destination are attached to the end entry.
		/// </summary>
		private void LogFinish(string source, string destination, TransferStatus status = null)
		{
			ILogger logger = _logger
				.WithSensitiveData(LoggerProperty.Source, source)
				.WithSensitiveData(LoggerProperty.Destination, destination);

			if (status != null)
			{
				logger = logger.ForContext(LoggerProperty.ResultsTotalBytesTransferred, status.BytesTransferred)
					.ForContext(LoggerProperty.ResultsTotalFilesTransferred, status.NumberOfFilesTransferred)
					.ForContext(LoggerProperty.ResultsTotalFilesSkipped, status.NumberOfFilesSkipped)
					.ForContext(LoggerProperty.ResultsTotalFilesFailed, status.NumberOfFilesFailed);
			}

			logger.EndOperation(Operation.TransferRunning);
		}

		private void Configure(TransferContext context)
		{
			// Overwrites any logger already set on the context, so Data Movement messages for this
			// transfer go through the adapted logger.
			context.Logger = _dataMovementLoggerAdapter.Adapt(_logger);
			// TransferManager.Configurations is static, so the prefix is shared by all transfers
			// in the process and rewritten on every call.
			TransferManager.Configurations.UserAgentPrefix = string.Format(AzureConstants.UserAgentFormat, GetVersion());
		}

		private static string GetVersion()
		{
			// An assembly without a version yields an empty string, so the format call still gets
			// a non-null argument.
			return Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? string.Empty;
		}
	}
}
