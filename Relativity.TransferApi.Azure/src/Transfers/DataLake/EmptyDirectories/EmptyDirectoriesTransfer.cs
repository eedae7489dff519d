/*
 * Runs one empty-directory transfer as an ITransfer by layering handlers around a call to the
 * transfer manager. ExecuteAsync goes through the cancellation handler, then the
 * authentication-issue handler, then the exception handler, then a guard that waits on progress.
 * Only then does it ask the manager to walk the first source node and create directories under the
 * destination. The injected transfer context is shared: the manager reports each directory into
 * it, observers read progress from it through Subscribe, and ExecuteAsync signals it with OnError
 * on failure and Complete at the end. Subclasses only choose direction and object type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Interfaces.Transfers;
using Relativity.TransferApi.Azure.Interfaces.Transfers.EmptyDirectories;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Interfaces;
using Serilog;

namespace Relativity.TransferApi.Azure.Transfers.DataLake.EmptyDirectories
{
	internal abstract class EmptyDirectoriesTransfer : ITransfer
	{
		private readonly IAuthenticationIssueHandler _authenticationIssueHandler;
		private readonly ITransferContext _emptyDirectoriesTransferContext;
		private readonly IEmptyDirectoriesTransferManager _emptyDirectoriesTransferManager;
		private readonly IExceptionHandler _exceptionHandler;
		private readonly ILogger _logger;
		private readonly ITransferCancelledHandler _transferCancelledHandler;
		private readonly ITransferProgressCompletionGuard _transferProgressCompletionGuard;
		private readonly TransferRequest _transferRequest;

		protected EmptyDirectoriesTransfer(TransferRequest transferRequest, IEmptyDirectoriesTransferManager emptyDirectoriesTransferManager,
			ITransferContext transferContext, IExceptionHandler exceptionHandler, ILogger logger, IAuthenticationIssueHandler authenticationIssueHandler,
			ITransferCancelledHandler transferCancelledHandler, ITransferProgressCompletionGuard transferProgressCompletionGuard)
		{
			_transferRequest = transferRequest;
			_emptyDirectoriesTransferManager = emptyDirectoriesTransferManager;
			_exceptionHandler = exceptionHandler;
			_logger = logger;
			_authenticationIssueHandler = authenticationIssueHandler;
			_transferCancelledHandler = transferCancelledHandler;
			_transferProgressCompletionGuard = transferProgressCompletionGuard;
			_emptyDirectoriesTransferContext = transferContext;
		}

		public abstract TransferDirection Direction { get; }
		public abstract TransferObjectType ObjectType { get; }
		public Guid CorrelationId => _transferRequest.CorrelationId;

		public IEnumerable<INode> Source => _transferRequest.Source;

		public INode Destination => _transferRequest.Destination;

		public TransferOptions Configuration => _transferRequest.Configuration;

		/// <summary>
		/// Observers see the context's progress only while the authentication-issue handler reports
		/// the transfer as not aborted. The filter ignores the progress item itself, so while the
		/// transfer counts as aborted every item is dropped.
		/// </summary>
		public IDisposable Subscribe(IObserver<TransferProgress> observer) =>
				_emptyDirectoriesTransferContext.Where(TransferIsNotAborted).Subscribe(observer);

		public async Task<RawTransferResult> ExecuteAsync(CancellationToken cancellationToken)
		{
			try
			{
				return await _transferCancelledHandler.HandleAsync(ct => _authenticationIssueHandler.HandleAsync(ExecuteWithExceptionHandlingAsync, ct),
						cancellationToken).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				// The error is pushed to the context's observers and then rethrown unchanged, so
				// callers still get the exception; the finally block runs Complete afterwards.
				_emptyDirectoriesTransferContext.OnError(ex);
				throw;
			}
			finally
			{
				// Runs on success and failure alike, so the context gets a completion call
				// whenever ExecuteAsync ends.
				_emptyDirectoriesTransferContext.Complete();
			}
		}

		public void Dispose()
		{
			// Do not dispose the TransferContext here!
		}

		private Task<RawTransferResult> ExecuteWithExceptionHandlingAsync(CancellationToken cancellationToken)
		{
			return _exceptionHandler.HandleAsync(
					async () => await ExecuteWithTransferProgressCompletionGuardAsync(cancellationToken).ConfigureAwait(false));
		}

		private async Task<RawTransferResult> ExecuteWithTransferProgressCompletionGuardAsync(CancellationToken cancellationToken)
		{
			var result = await TransferEmptyDirectoriesAsync(cancellationToken).ConfigureAwait(false);
			// The guard is given the manager's result and awaited before that result is returned,
			// so ExecuteAsync does not finish while the guard is still waiting on progress.
			await _transferProgressCompletionGuard.WaitForProgressAsync(result).ConfigureAwait(false);
			return result;
		}

		private async Task<RawTransferResult> TransferEmptyDirectoriesAsync(CancellationToken cancellationToken)
		{
			// Only the first source node is used; an empty Source makes First throw
			// InvalidOperationException before the manager is called.
			LogStart(Source.First().AbsolutePath, Destination.AbsolutePath);
			var result = await _emptyDirectoriesTransferManager.ExecuteAsync(Source.First(), Destination, _emptyDirectoriesTransferContext, cancellationToken)
				.ConfigureAwait(false);
			LogResult(result);
			return result;
		}

		private void LogStart(string source, string destination)
		{
			_logger.WithSensitiveData(LoggerProperty.Source, source).WithSensitiveData(LoggerProperty.Destination, destination)
					.StartOperation(Operation.CreateEmptyDirectories);
		}

		private void LogResult(RawTransferResult result)
		{
			// Each count of the result goes on the log context. State may be null, in which case
			// status and status code are logged as null.
			_logger.ForContext(LoggerProperty.ResultsTotalBytesTransferred, result.TotalBytesTransferred)
					.ForContext(LoggerProperty.ResultsTotalFilesTransferred, result.TotalFilesTransferred)
					.ForContext(LoggerProperty.ResultsTotalFilesFailed, result.TotalFilesFailed)
					.ForContext(LoggerProperty.ResultsTotalFilesSkipped, result.TotalFilesSkipped)
					.ForContext(LoggerProperty.ResultsTotalEmptyDirectoriesTransferred, result.TotalEmptyDirectoriesTransferred)
					.ForContext(LoggerProperty.ResultsTotalEmptyDirectoriesSkipped, result.TotalEmptyDirectoriesSkipped)
					.ForContext(LoggerProperty.ResultsTotalEmptyDirectoriesFailed, result.TotalEmptyDirectoriesFailed)
					.ForContext(LoggerProperty.ResultStatus, result.State?.Status)
					.ForContext(LoggerProperty.ResultStatusCode, result.State?.StatusCode).EndOperation(Operation.CreateEmptyDirectories);
		}

		private bool TransferIsNotAborted(TransferProgress tp) => _authenticationIssueHandler.IsTransferNotAborted();
	}
}
