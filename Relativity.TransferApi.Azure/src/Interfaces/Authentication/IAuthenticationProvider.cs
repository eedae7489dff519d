/*
 * Supplies storage credentials asynchronously, taking a cancellation token for the fetch.
 */
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Azure.Authentication;

namespace Relativity.TransferApi.Azure.Interfaces.Authentication
{
	public interface IAuthenticationProvider
	{
		Task<TapiStorageCredentials> GetStorageCredentialsAsync(CancellationToken cancellationToken);
	}
}
