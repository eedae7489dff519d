/*
 * Turns a failed call into a transfer-wide abort: whoever holds CancellationToken sees
 * cancellation once CheckIfShouldAbort receives an AuthenticationException, and any other
 * exception leaves the token untouched.
 */
using System;
using System.Threading;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Interfaces.Exceptions.Authentication;
using Serilog;

namespace Relativity.TransferApi.Azure.Authentication
{
	internal class AuthenticationTokenGuard : IAuthenticationTokenGuard
	{
		private readonly ILogger _logger;
		private readonly CancellationTokenSource _tcs;

		public AuthenticationTokenGuard(ILogger logger)
		{
			_logger = logger;
			_tcs = new CancellationTokenSource();
		}

		public CancellationToken CancellationToken => _tcs.Token;

		public void Dispose()
		{
			_tcs?.Dispose();
		}

		public void CheckIfShouldAbort(Exception exception)
		{
			bool isAuthenticationException = exception is AuthenticationException;
			if (isAuthenticationException)
			{
				_logger.Error(exception, "Client is not authorized to transfer the data. Transfer will be aborted.");
				// Cancelling the shared source signals every operation that took this guard's
				// token that it should stop.
				_tcs.Cancel();
			}
		}
	}
}
