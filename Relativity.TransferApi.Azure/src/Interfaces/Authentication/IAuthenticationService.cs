/*
 * Hands out storage credentials and, on request, obtains fresh ones to replace credentials the
 * caller already holds. It is asynchronously disposable, so its owner disposes it when done.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Azure.Authentication;

namespace Relativity.TransferApi.Azure.Interfaces.Authentication
{
	internal interface IAuthenticationService : IAsyncDisposable
	{
		Task<TapiStorageCredentials> GetCredentialsAsync(CancellationToken cancellationToken);
		Task<TapiStorageCredentials> GetCredentialsEnforcingRefreshAsync(TapiStorageCredentials storageCredentials, CancellationToken cancellationToken);
	}
}
