/*
 * Exposes a cancellation token and a hook that may cancel it based on an exception.
 */
using System;
using System.Threading;

namespace Relativity.TransferApi.Azure.Interfaces.Authentication
{
	internal interface IAuthenticationTokenGuard : IDisposable
	{
		CancellationToken CancellationToken { get; }

		void CheckIfShouldAbort(Exception exception);
	}
}
