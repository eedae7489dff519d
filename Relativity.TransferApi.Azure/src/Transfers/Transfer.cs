/*
 * Serves as the base for Azure transfers: derived classes supply direction, object type and the
 * core ExecuteAsync step. The public ExecuteAsync runs that step through layers, from the
 * authentication handler down to the exception handler, the cancellation handler and the progress
 * completion guard. It creates a lazy transfer context wrapper for each run and disposes it
 * afterwards only if it was created. The progress context shared with subscribers always receives
 * Complete, and it also receives OnError when execution throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Context;
using Relativity.TransferApi.Azure.Interfaces.Transfers;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Interfaces;
using System.Collections.Generic;
using System.Reactive.Linq;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Dto;

namespace Relativity.TransferApi.Azure.Transfers
{
	internal abstract class Transfer : ITransfer
	{
		private readonly IAuthenticationIssueHandler _authenticationIssueHandler;
		private readonly IExceptionHandler _exceptionHandler;
		private readonly ITransferCancelledHandler _transferCancelledHandler;
		private readonly ITransferProgressCompletionGuard _transferProgressCompletionGuard;

		protected readonly ILogger Logger;

		protected IObservableTransferContext ObservableContext { get; }

		protected Transfer(TransferRequest transferRequest,
			ILogger logger,
			IExceptionHandler exceptionHandler,
			IObservableTransferContext observableContext,
			IAuthenticationIssueHandler authenticationIssueHandler,
			ITransferCancelledHandler transferCancelledHandler,
			ITransferProgressCompletionGuard transferProgressCompletionGuard)
		{
			_exceptionHandler = exceptionHandler;
			_authenticationIssueHandler = authenticationIssueHandler;
			_transferCancelledHandler = transferCancelledHandler;
			_transferProgressCompletionGuard = transferProgressCompletionGuard;

			Configuration = transferRequest.Configuration;
			CorrelationId = transferRequest.CorrelationId;
			Source = transferRequest.Source;
			Destination = transferRequest.Destination;
			Logger = logger;
			ObservableContext = observableContext;
		}

		public Guid CorrelationId { get; }

		public abstract TransferDirection Direction { get; }

		public abstract TransferObjectType ObjectType { get; }

		public IEnumerable<INode> Source { get; }

		public INode Destination { get; }

		public TransferOptions Configuration { get; }

		/// <summary>
		/// notifies th observer about the transfer progress
		/// </summary>
		public IDisposable Subscribe(IObserver<TransferProgress> observer)
		{
			// Every progress item is dropped once the authentication guard has cancelled its
			// token, so observers see nothing after an abort. The predicate ignores the item
			// itself.
			return ObservableContext.Where(TransferIsNotAborted).Subscribe(observer);
		}

		private bool TransferIsNotAborted(TransferProgress tp)
		{
			return _authenticationIssueHandler.IsTransferNotAborted();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public async Task<RawTransferResult> ExecuteAsync(CancellationToken cancellationToken)
		{
			// The configuration is logged before any handler runs, so it is recorded even for runs
			// that fail straight away.
			Configuration.DumpTo(Logger); // Log configuration settings

			try
			{
				return await _authenticationIssueHandler.HandleAsync(ExecuteWithErrorHandlingAsync, cancellationToken)
					.ConfigureAwait(false);
			}
			catch (Exception e)
			{
				// Observers receive the error before it is rethrown to the caller, and Complete
				// still runs in finally.
				ObservableContext.OnError(e);
				throw;
			}
			finally
			{
				ObservableContext.Complete();
			}
		}

		protected abstract Task<RawTransferResult> ExecuteAsync(
			Lazy<ITransferContextWrapper> lazyContextWrapper, CancellationToken cancellationToken);

		protected virtual void Dispose(bool disposing)
		{
			// Only the completion guard is released here, and a null guard is tolerated.
			_transferProgressCompletionGuard?.Dispose();
		}

		private Task<RawTransferResult> ExecuteWithErrorHandlingAsync(CancellationToken cancellationToken)
		{
			return _exceptionHandler.HandleAsync(
				() => _transferCancelledHandler.HandleAsync(
					ct => ExecuteWithTransferProgressCompletionGuardAsync(cancellationToken),
					cancellationToken));
		}

		private async Task<RawTransferResult> ExecuteWithTransferProgressCompletionGuardAsync(
			CancellationToken cancellationToken)
		{
			RawTransferResult rawTransferResult = await DoExecuteAsync(cancellationToken).ConfigureAwait(false);
			// Waiting on the guard with the finished result delays the return until remaining
			// progress for that result has been reported.
			await _transferProgressCompletionGuard.WaitForProgressAsync(rawTransferResult).ConfigureAwait(false);

			return rawTransferResult;
		}

		private async Task<RawTransferResult> DoExecuteAsync(CancellationToken cancellationToken)
		{
			// The wrapper is lazy, so a derived ExecuteAsync that never reads Value creates no
			// context at all.
			var transferContextWrapper = ObservableContext.CreateContextWrapper(CorrelationId, Configuration);
			try
			{
				return await ExecuteAsync(
					transferContextWrapper,
					cancellationToken).ConfigureAwait(false);
			}
			finally
			{
				DisposeIfCreated(transferContextWrapper);
			}
		}

		private static void DisposeIfCreated(Lazy<ITransferContextWrapper> transferContextWrapper)
		{
			// Checking IsValueCreated avoids building a wrapper just to dispose it.
			if (transferContextWrapper.IsValueCreated)
			{
				transferContextWrapper.Value.Dispose();
			}
		}
	}
}
