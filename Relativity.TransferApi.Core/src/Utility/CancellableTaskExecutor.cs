/*
 * Runs a caller-supplied task under a token linked to an internal and an external cancellation
 * source, then tells the two apart. Internal cancellation becomes a new exception of the caller's
 * chosen type, while external cancellation is logged and rethrown unchanged.
 */
using Relativity.TransferApi.Core.Interfaces.Utility;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Utility
{
	/// <inheritdoc cref="ICancellableTaskExecutor"/>
	internal class CancellableTaskExecutor : ICancellableTaskExecutor
	{
		private readonly CancellationToken _externalCancellationToken;
		private readonly CancellationToken _internalCancellationToken;
		private readonly ILogger _logger;

		public CancellableTaskExecutor(ILogger logger, CancellationToken internalCancellationToken, CancellationToken externalCancellationToken)
		{
			_logger = logger;
			_internalCancellationToken = internalCancellationToken;
			_externalCancellationToken = externalCancellationToken;
		}

		/// <inheritdoc cref="ICancellableTaskExecutor"/>
		public async Task<T> ExecuteAsync<T, TException>(Func<CancellationToken, Task<T>> cancellableTaskCreator)
			where TException : Exception, new()
		{
			using (var linkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_internalCancellationToken, _externalCancellationToken))
			{
				try
				{
					// If either token is already cancelled, this throws before the creator is
					// invoked, so the task is never started.
					linkedCancellationTokenSource.Token.ThrowIfCancellationRequested();
					T result = await cancellableTaskCreator(linkedCancellationTokenSource.Token).ConfigureAwait(false);
					// A task that completes despite a late external cancel still returns its
					// result; the cancel is only logged.
					if (_externalCancellationToken.IsCancellationRequested)
					{
						_logger.Warning("Operation has been cancelled externally by the client.");
					}
					return result;
				}
				catch (OperationCanceledException e)
				{
					// The internal token is checked first, so when both are cancelled the caller
					// gets TException; any other OperationCanceledException, even one raised with
					// neither token set, is logged as external and rethrown.
					if (_internalCancellationToken.IsCancellationRequested)
					{
						_logger.Warning(e, "Operation has been cancelled internally.");
						throw new TException();
					}

					_logger.Warning(e, "Operation has been cancelled externally by the client.");
					throw;
				}
			}
		}
	}
}
