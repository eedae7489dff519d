/*
 * Wraps a transfer so that an authentication failure aborts it and comes back as
 * InvalidTokenException. The constructor subscribes to the progress stream and hands each progress
 * item's exception to the repository's current guard, which decides whether to cancel its token.
 * HandleAsync refreshes the repository, runs the transfer through an executor tied to both the
 * guard token and the caller token, and then checks the guard token again. IsTransferNotAborted
 * reads the same guard token, so it reports on whichever guard is current.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Azure.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Interfaces.Exceptions.Authentication;

namespace Relativity.TransferApi.Azure.Transfers
{
	internal class AuthenticationIssueHandler : IAuthenticationIssueHandler
	{
		private readonly IAuthenticationTokenGuardRepository _authenticationTokenGuardRepository;
		private readonly ICancellableTaskExecutorFactory _cancellableTaskExecutorFactory;

		public AuthenticationIssueHandler(ICancellableTaskExecutorFactory cancellableTaskExecutorFactory,
			IObservable<TransferProgress> progressObservable,
			IAuthenticationTokenGuardRepository authenticationTokenGuardRepository)
			: this(cancellableTaskExecutorFactory, progressObservable, authenticationTokenGuardRepository, null)
		{
		}

		/// <summary>
		/// Tests can pass a scheduler so that progress callbacks run on it; the public constructor
		/// passes null.
		/// </summary>
		internal AuthenticationIssueHandler(ICancellableTaskExecutorFactory cancellableTaskExecutorFactory,
			IObservable<TransferProgress> progressObservable,
			IAuthenticationTokenGuardRepository authenticationTokenGuardRepository, 
			IScheduler scheduler = null)
		{
			_cancellableTaskExecutorFactory = cancellableTaskExecutorFactory;
			_authenticationTokenGuardRepository = authenticationTokenGuardRepository;
			ObserveIfAuthenticationIssueOccurs(progressObservable, scheduler);
		}

		private void ObserveIfAuthenticationIssueOccurs(IObservable<TransferProgress> progressObservable, 
			IScheduler scheduler)
		{
			// With no scheduler, the guard check runs on whatever thread publishes the progress.
			if (scheduler is { })
			{
				progressObservable = progressObservable.ObserveOn(scheduler);
			}

			progressObservable.Subscribe(AbortTransferIfAuthenticationIssueOccurs);
		}

		public async Task<RawTransferResult> HandleAsync(
			Func<CancellationToken, Task<RawTransferResult>> transfer, 
			CancellationToken token)
		{
			return await ExecuteWithHandlingAuthenticationIssuesAsync(transfer, token).ConfigureAwait(false);
		}

		public bool IsTransferNotAborted()
		{
			return !_authenticationTokenGuardRepository.Current.CancellationToken.IsCancellationRequested;
		}

		private void AbortTransferIfAuthenticationIssueOccurs(TransferProgress tp)
		{
			_authenticationTokenGuardRepository.Current.CheckIfShouldAbort(tp.Exception);
		}

		private async Task<RawTransferResult> ExecuteWithHandlingAuthenticationIssuesAsync(
			Func<CancellationToken, Task<RawTransferResult>> executeFunc,
			CancellationToken cancellationToken)
		{
			// Refresh runs before CreateExecutor reads Current, so the executor is tied to the
			// guard that Refresh leaves current and not to the guard from an earlier run.
			_authenticationTokenGuardRepository.Refresh();

			return await CreateExecutor(cancellationToken)
				.ExecuteAsync<RawTransferResult, InvalidTokenException>(async token =>
				{
					return await SafeExecuteAsync(executeFunc, token).ConfigureAwait(false);	
				}).ConfigureAwait(false);
		}

		private async Task<RawTransferResult> SafeExecuteAsync(Func<CancellationToken, Task<RawTransferResult>> executeFunc,
			CancellationToken token)
		{
			RawTransferResult result = await executeFunc(token).ConfigureAwait(false);
			
			// The check runs after the transfer returns, because a guard cancelled by a progress
			// item during the run would otherwise go unreported. The method then throws instead of
			// returning a partial result.
			CheckTokenValidity();
            
			return result;
		}

		private void CheckTokenValidity()
		{
			if (_authenticationTokenGuardRepository.Current.CancellationToken.IsCancellationRequested)
			{
				throw new InvalidTokenException("One or more items were failed because of authorization error");
			}
		}

		private ICancellableTaskExecutor CreateExecutor(CancellationToken cancellationToken)
		{
			// The executor receives both tokens, so cancelling either the authentication guard or
			// the caller's token affects the run.
			return _cancellableTaskExecutorFactory.Create(_authenticationTokenGuardRepository.Current.CancellationToken, cancellationToken);
		}
	}
}
