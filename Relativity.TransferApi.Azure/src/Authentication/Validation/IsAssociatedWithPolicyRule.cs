/*
 * Reports whether a SAS token names a stored access policy, meaning its si query parameter is
 * present and not empty.
 */
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Interfaces.Authentication.Validation;

namespace Relativity.TransferApi.Azure.Authentication.Validation
{
	internal class IsAssociatedWithPolicyRule : IValidationRule<string>
	{
		public Task<bool> ValidateAsync(string sasToken)
		{
			return Task.FromResult(SasStringParser.IsNamedPolicy(sasToken));
		}
	}
}
