/*
 * One builder step: supplying an authentication provider leads to the required logger step.
 */
using Relativity.TransferApi.Azure.Interfaces.Authentication;

namespace Relativity.TransferApi.Azure.Interfaces.Clients
{
	public interface IAuthenticationProviderRequiredParam<out T>
	{
		ILoggerRequiredParam<T> WithAuthentication(IAuthenticationProvider authenticationProvider);
	}
}
