/*
 * Reports whether the credentials are a shared access signature, completing synchronously with the
 * credentials' IsSAS flag.
 */
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Interfaces.Authentication.Validation;

namespace Relativity.TransferApi.Azure.Authentication.Validation
{
	internal class IsSasTokenRule : IValidationRule<TapiStorageCredentials>
	{
		public Task<bool> ValidateAsync(TapiStorageCredentials credentials)
		{
			return Task.FromResult(credentials.IsSAS);
		}
	}
}
